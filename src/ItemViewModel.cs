/*
 * Represents one news item for data binding. Each string property setter raises PropertyChanged
 * only when the stored value actually changes. Description is shortened before that comparison, so
 * the stored and compared value is the truncated one. Pubdate is an automatic property and raises
 * no notification.
 */
using System;
using System.ComponentModel;

namespace NewsReader
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Comparing first avoids raising PropertyChanged when the same title is assigned
                // again.
                if (value != title)
                {
                    title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// Backing field for the Permalink property further down.
        /// </summary>
        private string permalink;
        private string tag;
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                if (value != tag)
                {
                    tag = value;
                    NotifyPropertyChanged("Tag");
                }
            }
        }
        private string source;
        public string Source
        {
            get
            {
                return source;
            }
            set
            {
                if (value != source)
                {
                    source = value;
                    NotifyPropertyChanged("Source");
                }
            }
        }
        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                string val = value;
                // Text longer than 160 characters is cut at the first space at or after index 150,
                // then "..." is appended. For a 200-character string whose first space from index
                // 150 is at 155, the stored value is 155 characters plus "...". With no space
                // after 150, i reaches the end and the whole string is kept with "..." added. Text
                // of exactly 160 characters is left unchanged.
                if (val.Length > 160)
                {
                    int i = 150;
                    for (; i < val.Length; i++)
                    {
                        if (val[i] == ' ') break;
                    }
                    val = val.Substring(0, i) + "...";
                }
                if (val != description)
                {
                    description = val;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Permalink
        {
            get
            {
                return permalink;
            }
            set
            {
                if (value != permalink)
                {
                    permalink = value;
                    NotifyPropertyChanged("Permalink");
                }
            }
        }
        public DateTime Pubdate { get; set; }

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call if the last handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
