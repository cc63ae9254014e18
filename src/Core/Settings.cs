/*
 * Holds user preferences in one static instance loaded from storage when the class is first used;
 * Save writes that instance back through StateManager.
 */
using NewsReader.DAL;

namespace NewsReader.Core
{
 
    public class Settings
    {

        public static Settings Instance = StateManager.LoadSettings();
        public int LastPivotSelected { get; set; }
        public string InstapaperUser { get; set; }
        public string InstapaperPass { get; set; }
        public bool MobileSites { get; set; }

        public Settings()
        { }

        public void Save()
        {
            StateManager.SaveSettings(this);
        }
    }
}
