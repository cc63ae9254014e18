using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using NewsReader.Core;
using NewsReader.DAL;

namespace NewsReader
{
    public partial class App : Application
    {
        // Pivots
        private static ObservableCollection<NewsPivotItem> mainPivots = new ObservableCollection<NewsPivotItem>();
        // Pivots
        public static ObservableCollection<NewsPivotItem> MainPivots { get { return mainPivots; } }
        // Data for item template
        public static DataTemplate ItemTemplate;
        /// <summary>
        /// Set from outside this file; this class never invokes it, so it stays null until
        /// assigned.
        /// </summary>
        public static Action<string> VisitPageAction;
        // Indicator for trial app
        public static bool IsTrial;
        /// <summary>
        /// The pivot collection is only changed through these three helpers; StateManager fills it
        /// and SaveNewsPivots writes it back in this order.
        /// </summary>
        public static void RemovePivot(NewsPivotItem p) { mainPivots.Remove(p); }
        public static void ClearPivots() { mainPivots.Clear(); }
        public static void AddPivot(NewsPivotItem p) { mainPivots.Add(p); }
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

             }

            // InitializeComponent must run before InitializePhoneApplication so the lifetime
            // events declared in App.xaml are wired up when the frame is created.
            InitializeComponent();  
            InitializePhoneApplication();
        }

        /// <summary>
        /// Reads the licence on both Launching and Activated because IsTrial is a static and is
        /// lost when the process is torn down between deactivation and reactivation.
        /// </summary>
        private void Init()
        {
            LicenseInformation license = new Microsoft.Phone.Marketplace.LicenseInformation();
            IsTrial = license.IsTrial(); 
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Init();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Init();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            SaveState();
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SaveState();
        }

        // Saves the pivots and settings on both Deactivated and Closing
        private void SaveState()
        {
            // Saving is skipped while no pivots are loaded, so an early deactivation cannot
            // overwrite the stored pivot list with an empty one. Settings are saved only in this
            // same case.
            if (MainPivots != null && MainPivots.Count > 0)
            {
                StateManager.SaveNewsPivots();
                Settings.Instance.Save();
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Outside the debugger a failed navigation is left unhandled here.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The exception is not marked handled, so outside the debugger the runtime still ends
            // the app.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // The constructor may run this again; the flag keeps a second frame and duplicate
            // handlers from being created.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is assigned only after the first navigation, keeping the splash screen
            // until the first page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
