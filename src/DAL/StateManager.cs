/*
 * Persists app state in isolated storage as XML or plain text. The pivot list goes to
 * NewsPivotItems.xml, each feed's parsed items to newsdata, each feed's last refresh time to
 * newsstate, and settings to settings.dat. A pivot's Guid is the file name that links it to its
 * cached items and refresh time. Load methods turn storage or parse errors into fallbacks: default
 * pivots, an empty collection, DateTime.MinValue or new Settings. Save methods discard exceptions.
 * Pivots are loaded straight into App's shared collection rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using NewsReader.Core;

namespace NewsReader.DAL
{
    public class StateManager
    {

        /// <summary>
        /// Fetches the sources that we need to display  
        /// </summary>
        public static void GetPivotsToShow()
        {
            // Saved pivots are appended to whatever App.MainPivots already holds, so this expects
            // an empty collection.
            try
            {
                using (IsolatedStorageFile s = IsolatedStorageFile.GetUserStoreForApplication())
                {


                    // FileMode.Open throws when the file does not exist yet, such as on first run;
                    // the catch below then installs the defaults.
                    using (IsolatedStorageFileStream file = s.OpenFile("NewsPivotItems.xml", FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(List<PivotSerializer>));
                        List<PivotSerializer> deserialized =
                         (List<PivotSerializer>)serializer.Deserialize(file);
                        // Add each pivot
                        foreach (var item in deserialized)
                        {
                            App.AddPivot(new NewsPivotItem(item.Header, item.FeedUrl, item.Id));
                        }

                        // If nothing in saved state, fill default array
                        if (App.MainPivots.Count == 0)
                        {
                            // A file that deserializes to an empty list also falls back to the
                            // defaults, so the app never starts with zero pivots from a saved
                            // state.
                            DefaultPivots();
                        }


                    }
                }
            }
            catch (Exception)
            {
                // DefaultPivots clears the collection first, so any pivots added before a failure
                // part-way through the loop are discarded rather than mixed with the defaults.
                DefaultPivots();
            }
        }


        /// <summary>
        /// Set default pivots OR after user delete all 
        /// </summary>
        public static void DefaultPivots()
        {
            // Clearing first makes the defaults replace the current pivots instead of being added
            // after them.
            App.ClearPivots();

            // Fixed Guids give the default pivots the same ids after every reset, so their cached
            // newsdata and newsstate files still match them.
            App.AddPivot(new NewsPivotItem("top stories", BING, new Guid(BIN_ID1)));
            App.AddPivot(new NewsPivotItem("u.s.", US, new Guid(BIN_ID2)));
            App.AddPivot(new NewsPivotItem("world", WORLD, new Guid(BIN_ID3)));
            App.AddPivot(new NewsPivotItem("entertainment", ENTERTAINMENT, new Guid(BIN_ID4)));
            App.AddPivot(new NewsPivotItem("sci/tech", SCIENCE, new Guid(BIN_ID5)));
            App.AddPivot(new NewsPivotItem("business", BUSINESS, new Guid(BIN_ID6)));
            App.AddPivot(new NewsPivotItem("politics", POLITICS, new Guid(BIN_ID7)));
            App.AddPivot(new NewsPivotItem("sports", SPORTS, new Guid(BIN_ID8)));
            App.AddPivot(new NewsPivotItem("health", HEALTH, new Guid(BIN_ID9)));
        }
        /// <summary>
        /// These ids must stay distinct and unchanged; changing one leaves that pivot's saved feed
        /// and refresh-time files unreachable.
        /// </summary>
        const string BIN_ID1 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFC";
        const string BIN_ID2 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFB";
        const string BIN_ID3 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFA";
        const string BIN_ID4 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFD";
        const string BIN_ID5 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFE";
        const string BIN_ID6 = "F2B5F80C-2EA5-4B1A-971D-951320A69FFF";
        const string BIN_ID7 = "F2B5F80C-2EA5-4B1A-971D-951320A69FAC";
        const string BIN_ID8 = "F2B5F80C-2EA5-4B1A-971D-951320A69FBC";
        const string BIN_ID9 = "F2B5F80C-2EA5-4B1A-971D-951320A69FCC";
        /// <summary>
        /// The category URLs differ from this one only by their News.Category parameter. All of
        /// them end with an empty Query= value, which is the same base URL that AddSearchPage
        /// appends its search text to.
        /// </summary>
        const string BING = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.SortBy=Date&Query=";
        const string US = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_US&News.SortBy=Date&Query=";
        const string WORLD = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_World&News.SortBy=Date&Query=";
        const string ENTERTAINMENT = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_Entertainment&News.SortBy=Date&Query=";
        const string SCIENCE = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_ScienceAndTechnology&News.SortBy=Date&Query=";
        const string BUSINESS = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_Business&News.SortBy=Date&Query=";
        const string POLITICS = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_Politics&News.SortBy=Date&Query=";
        const string SPORTS = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_Sports&News.SortBy=Date&Query=";
        const string HEALTH = "http://api.bing.com/rss.aspx?Source=News&Market=en-US&Version=2.0&News.Category=rt_Health&News.SortBy=Date&Query=";

        /// <summary>
        /// Save News feed data after RSS parsing
        /// </summary>
        /// <param name="data">Parsed collection</param>
        /// <param name="id">Id of process to save</param>
        public static void SaveNewsFeed(ObservableCollection<ItemViewModel> data, Guid id)
        {

            // Null data and Guid.Empty ids are skipped, matching GetSavedNewsFeed, which returns
            // an empty collection for Guid.Empty.
            if (data == null || id == Guid.Empty) return;

            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {

                    // The directory is created before OpenFile, because opening a file in a
                    // missing directory fails.
                    if (!isolatedStorage.DirectoryExists("newsdata"))
                        isolatedStorage.CreateDirectory("newsdata");

                    // The file name is the Guid's string form, so each feed has exactly one cache
                    // file, which later saves overwrite.
                    string fileToRetrieve = "newsdata\\" + id.ToString(); 

                    // FileMode.Create truncates an existing file, so the previous cache is fully
                    // replaced rather than appended to.
                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Create))
                    {
                        // The serializer is built from the runtime type of data, which must match
                        // the ObservableCollection<ItemViewModel> type that GetSavedNewsFeed
                        // deserializes with.
                        var ser = new XmlSerializer(data.GetType());
                        ser.Serialize(file, data);
                    }
                }
            }
            catch{ }
        }

        /// <summary>
        /// Fetches saved news feed from disk
        /// </summary>
        /// <param name="id">Id of process to fetch</param>
        /// <returns>Collection of items</returns>
        public static ObservableCollection<ItemViewModel> GetSavedNewsFeed(Guid id)
        {
            if (id == Guid.Empty) return new ObservableCollection<ItemViewModel>();
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileToRetrieve = "newsdata\\" + id.ToString();
                    // A feed that was never saved has no file; the resulting exception is caught
                    // and an empty collection is returned.
                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof(ObservableCollection<ItemViewModel>));
                        return serializer.Deserialize(file) as ObservableCollection<ItemViewModel>;
                    }
                }
            }
            catch
            {
                // Callers get an empty collection instead of null on any failure, including an
                // unreadable or partly written file.
                return new ObservableCollection<ItemViewModel>();
            }
        }

        /// <summary>
        /// Saved last refresh time for specific feed
        /// </summary>
        /// <param name="id">Id of feed</param>
        public static void SaveLastRefreshForFeed(Guid id)
        {
            if (id == Guid.Empty) return;
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The newsstate directory is separate from newsdata, so a refresh time can be
                    // stored whether or not items were cached.
                    if (! isolatedStorage.DirectoryExists("newsstate"))
                          isolatedStorage.CreateDirectory("newsstate");

                    string fileToRetrieve = "newsstate\\" + id.ToString();

                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Create))
                    {
                        using (var writer = new StreamWriter(file))
                        {
                            // The time is written with the current culture's format and read back
                            // by Convert.ToDateTime, also with the current culture. If parsing
                            // fails, GetLastRefreshForFeed yields DateTime.MinValue.
                            writer.Write(DateTime.Now.ToString());
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads saved refresh time for specific feed
        /// </summary>
        /// <param name="id">Id of feed</param>
        /// <returns>Saved refresh time or minimum date in case of error</returns>
        public static DateTime GetLastRefreshForFeed(Guid id)
        {
            // DateTime.MinValue is the result for Guid.Empty, a missing file or unparsable text,
            // so such a feed looks as if it was never refreshed.
            var lastupdate = DateTime.MinValue;

            if (id == Guid.Empty) return lastupdate;

            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileToRetrieve = "newsstate\\" + id.ToString();

                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Open))
                    {
                        using (var reader = new StreamReader(file))
                        {
                            lastupdate = Convert.ToDateTime(reader.ReadLine());
                        }
                    }
                }
            }
            catch { }
            return lastupdate;
        }

        /// <summary>
        /// Save serialazible class stucture
        /// </summary>
        /// <param name="data"></param>
        internal static void SaveSettings(Settings data)
        {
            if (data == null) return;
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The file holds XML produced by XmlSerializer, whatever its extension.
                    string fileToRetrieve = "settings.dat";

                    // FileMode.Create overwrites the previous settings in full on each save.
                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Create))
                    {
                        var ser = new XmlSerializer(typeof(Settings));
                        ser.Serialize(file, data);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Load settings
        /// </summary>
        /// <returns></returns>
        internal static Settings LoadSettings()
        {
            Settings data = null;
            try
            {
                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string fileToRetrieve = "settings.dat";
                    using (IsolatedStorageFileStream file = isolatedStorage.OpenFile(fileToRetrieve, FileMode.Open))
                    {
                        var serializer = new XmlSerializer(typeof(Settings));
                        data = serializer.Deserialize(file) as Settings;
                    }
                }
            }
            catch { data = new Settings() { MobileSites = true }; }
            // A missing or unreadable file goes through the catch and yields Settings with
            // MobileSites true. A file that deserializes to null yields a plain Settings, where
            // MobileSites is false.
            if (data == null) data = new Settings();
            return data;
        }



        /// <summary>
        /// Save user pivot headers to show and uri to fetch
        /// </summary>
        internal static void SaveNewsPivots()
        {
            try
            {
                using (IsolatedStorageFile s = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream file = s.OpenFile("NewsPivotItems.xml", FileMode.Create))
                    {
                        // The list keeps the order of App.MainPivots, so GetPivotsToShow restores
                        // the pivots in the same order.
                        var ser = new List<PivotSerializer>();
                        foreach (NewsPivotItem item in App.MainPivots)
                        {
                            // Only Header (converted with ToString), FeedUrl and Id are stored; a
                            // reloaded pivot is rebuilt from exactly these three values.
                            ser.Add(new PivotSerializer() { Header = item.Header.ToString(), FeedUrl = item.FeedUrl, Id = item.Id});
                        }

                        var serializer = new XmlSerializer(ser.GetType());
                        serializer.Serialize(file, ser);
                    }

                }
            }
            catch (Exception)
            {
            }
        }

    }

    /// <summary>
    /// Serializer to store Pivot items
    /// </summary>
    public class PivotSerializer
    {
        public string Header { get; set; }
        public string FeedUrl { get; set; }
        public Guid Id { get; set; }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and the public get/set
        /// properties above to read and write the pivot list.
        /// </summary>
        public PivotSerializer()
        {

        }
    }
}
