using System;
using System.Collections.ObjectModel;

// Test double for the phone's isolated-storage StateManager, which needs the Silverlight app:
// NewsFetcher only hands each parsed feed to SaveNewsFeed.
namespace NewsReader.Core
{
}

namespace NewsReader.DAL
{
    public class StateManager
    {
        public static void SaveNewsFeed(ObservableCollection<ItemViewModel> data, Guid id)
        {
        }
    }
}
