/*
 * Shows the sensors that suit a given Mkb and lets the user pick one before moving on to MkbPage3.
 * On construction, GetSensorList picks either the user-space cache or the bundled resource list,
 * whichever passes its version check. getApplicableSensors then filters that list by the Mkb's
 * absolute total force and storage type, and sorts it by Id. The update button runs a background
 * thread that compares the web, cache and resource versions and downloads a newer list into the
 * cache. It then reloads the filtered list and reports the outcome in a message box. Changes to
 * the list, its source and version, and the update state are raised through PropertyChanged so
 * that bindings refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using MKB2.src.gui;
using System;
using MKB2.src.gui.sensorlistreader;
using System.Threading;

namespace MKB2.src.gui
{
    public partial class MkbPage2 : Page, System.ComponentModel.INotifyPropertyChanged
    {
        #region Field definitions
        private Mkb myMkb;
        /// <summary>
        /// The field is only ever replaced as a whole, followed by PropertyChanged for SensorList
        /// and ContainsSensors, so bindings re-read the new reference.
        /// </summary>
        private List<Sensor> sensorList; //don't modify the list, rather create new
        private string mySensorListSource;
        private int mySensorListVersion;
        private bool myUpdateInProgress;
        /// <summary>
        /// The lock object is static, so update threads started from any MkbPage2 instance run one
        /// after another rather than at the same time.
        /// </summary>
        private static object myPage2UpdateLock = new object();
        #endregion

        #region Public Custom Attribute Definitions

        /// <summary>
        /// Show progress of the update-process
        /// </summary>
        public bool UpdateInProgress
        {
            get { return myUpdateInProgress; }
            set
            {
                // The update thread sets this to true and back to false around its work.
                myUpdateInProgress = value;
                FirePropertyChanged("UpdateInProgress");
            }
        }

        /// <summary>
        /// Show from which source we read the localized SensorList
        /// </summary>
        public string SensorListSource
        {
            get { return mySensorListSource; }
            set { mySensorListSource = value; FirePropertyChanged("SensorListSource"); }
        }

        /// <summary>
        /// Show the version of the sensorlist
        /// </summary>
        public int SensorListVersion
        {
            get { return mySensorListVersion; }
            set { mySensorListVersion = value; FirePropertyChanged("SensorListVersion"); }
        }

        #endregion



        #region Constructors
        public MkbPage2(Mkb mkb)
        {
            myMkb = mkb;
            // The language provider is put into the page resources before InitializeComponent, so
            // it is in place when the XAML markup is loaded.
            Resources["Lang"] = Localization.Instance.DataProvider;
            InitializeComponent();
            SensorList sensorListTmp = GetSensorList();
            sensorList = getApplicableSensors(sensorListTmp);
            // ContainsSensors is derived from sensorList, so both notifications are raised
            // whenever the list is replaced.
            FirePropertyChanged("ContainsSensors");
            FirePropertyChanged("SensorList");
        }
        #endregion

        #region GetSensorList
        /// <summary>
        /// Loads the localized sensorlist.
        /// The local-file cache saved in the user space is used when its version is newer than the
        /// pre-defined local sensor list's; otherwise, or when the cache is missing or unreadable,
        /// the pre-defined local sensor list is loaded.
        /// </summary>
        /// <returns></returns>
        private SensorList GetSensorList()
        {
            ISensorListReader localCacheSensorListReader = new LocalCacheSensorListReader();
            SensorList sensorListTmp = null;

            // The bundled list is the default; it is skipped only if the cache is both newer and
            // reads without error.
            bool loadInPreDefinedLocalSensorList = true;
            bool checkForLocalCacheVersion = false;
            int localCacheVersion = -1;

            //load version number from pre-defined local file
            ISensorListReader resourcesSensorListReader = new ResourcesSensorListReader();
            int resourcesVersion = resourcesSensorListReader.GetVersion();

            if (localCacheVersion == -1)
            {
                // A failing cache version read is only shown in a debug box; the flag stays false
                // and the bundled list is used.
                try
                {
                    localCacheVersion = localCacheSensorListReader.GetVersion();
                    // The cache must be strictly newer: with resources at version 5, a cache at 5
                    // still loads resources, while a cache at 6 loads the cache.
                    if (localCacheVersion > resourcesVersion)
                        checkForLocalCacheVersion = true;
                }
                catch (Exception e)
                {
                    DebugHelper.ShowDebugMessageBox(e.Message + " " + e.StackTrace);
                }
            }

            if (checkForLocalCacheVersion)
            {
                try
                {
                    sensorListTmp = localCacheSensorListReader.ReadLocalizedSensorList();
                    SensorListSource = "C";
                    SensorListVersion = localCacheVersion;
                    // The flag is cleared only after a successful read, so an exception on the
                    // line above falls through to the bundled list.
                    loadInPreDefinedLocalSensorList = false;
                }
                catch (Exception e)
                {
                    DebugHelper.ShowDebugMessageBox(e.Message + " " + e.StackTrace);
                }
            }

            if (loadInPreDefinedLocalSensorList)
            {
                // This read is not wrapped in a try block, so an exception here propagates out of
                // the constructor.
                sensorListTmp = resourcesSensorListReader.ReadLocalizedSensorList();
                SensorListSource = "L";
                SensorListVersion = resourcesVersion;
            }

            return sensorListTmp;
        }

        private List<Sensor> getApplicableSensors(SensorList allSensorList)
        {
            List<Sensor> ret = null;

            // Keeps sensors whose inclusive force range contains the absolute total force; a
            // TotalForce of -120 keeps a sensor rated 100 to 150, because 120 lies in that range.
            List<Sensor> list = allSensorList.Items.Where(p => p.MinForcePerSensor <= Math.Abs(myMkb.TotalForce) && p.MaxForcePerSensor >= Math.Abs(myMkb.TotalForce)).ToList();

            // A singleSided storage keeps only SingleSided sensors; every other Storage value
            // keeps DualSided sensors.
            if (myMkb.Storage == Storage.singleSided)
            {
                ret = list.Where(p => p.SingleSided == true).ToList();
            }
            else
            {
                ret = list.Where(p => p.DualSided == true).ToList();
            }

            ret = ret.OrderBy(s => s.Id).ToList();

            return ret;
        }

        /// <summary>
        /// All applicable sensorlist for this page2-session
        /// </summary>
        public List<Sensor> SensorList { get { return sensorList; } }

        /// <summary>
        /// Property to determine if the sensorlist contains sensors
        /// </summary>
        public bool ContainsSensors { get { return sensorList != null && sensorList.Count > 0; } }
        #endregion


        private void Button_NextClick(object sender, RoutedEventArgs e)
        {
            // Moving on without a chosen sensor passes null to MkbPage3.
            NavigateToPage3(null);
        }

        private void Button_BackClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext must be a string; it is handed to Process.Start, which
            // opens it through the shell.
            System.Diagnostics.Process.Start((string)((Button)sender).DataContext);
        }

        private void FirePropertyChanged(string name)
        {
            // Without subscribers the event is null, so raising it is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its Sensor as DataContext, and that sensor is passed on to
            // the next page.
            Sensor s = (Sensor)((Button)sender).DataContext;
            NavigateToPage3(s);
        }

        private void NavigateToPage3(Sensor s)
        {
            this.NavigationService.Navigate(new MkbPage3(myMkb, s));
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            //Force loading of local sensorlist
            SensorList sl = (new ResourcesSensorListReader()).ReadLocalizedSensorList();
            // Unlike the other load paths, this skips getApplicableSensors, so the whole bundled
            // list is shown, sorted by Id but not filtered by force or storage.
            sensorList = sl.Items.OrderBy(s => s.Id).ToList();
            SensorListSource = "L";
            SensorListVersion = new ResourcesSensorListReader().GetVersion();
            FirePropertyChanged("ContainsSensors");
            FirePropertyChanged("SensorList");
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var s = ((ScrollViewer)sender);
            // The wheel is passed on when this viewer cannot move in the wheel's direction: when
            // there is no scrollable content, when it is at the top and Delta is positive
            // (scrolling up), or when it is at the bottom and Delta is negative (scrolling down).
            if ((s.ScrollableHeight == 0) || (s.VerticalOffset == 0 && e.Delta > 0) || (s.ScrollableHeight == s.VerticalOffset && e.Delta < 0))
            {
                if (!e.Handled)
                {
                    // Marking the preview event handled stops this viewer from consuming it, and a
                    // fresh MouseWheelEvent raised on the parent lets an outer scroll container
                    // scroll instead.
                    e.Handled = true;

                    var eventArg = new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                    eventArg.Source = sender;
                    var parent = (sender as System.Windows.Controls.Control).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
        }

        private void Button_Click_Update(object sender, RoutedEventArgs e)
        {
            // The check and download run on a separate thread, so the UI thread is not blocked;
            // only the message box is marshalled back through the Dispatcher.
            Thread mythread = new Thread(delegate()
            {
                lock (myPage2UpdateLock)
                {
                    UpdateInProgress = true;
                    UpdatingText = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/CheckingForUpdates").InnerText;
                    string errorMsg = null;
                    // The outcome has three states: true means the list was updated, false means
                    // an error occurred, and null means no newer version was found.
                    bool? updateResult = true;

                    HttpUpdateLocalCacheSensorList httpUpdateLocalCacheSensorList = new HttpUpdateLocalCacheSensorList();
                    LocalCacheSensorListReader localCacheSensorListReader = new LocalCacheSensorListReader();
                    try
                    {
                        int webversion = httpUpdateLocalCacheSensorList.GetVersion();
                        int localCacheVersion = -1;
                        ResourcesSensorListReader resourcesSensorListReader = new ResourcesSensorListReader();
                        int resourcesVersion = resourcesSensorListReader.GetVersion();

                        try
                        {
                            // If the cache is missing or unreadable, localCacheVersion stays at
                            // -1, so only the resource version limits the web version.
                            localCacheVersion = localCacheSensorListReader.GetVersion();
                        }
                        catch
                        {
                        }

                        // The web version must beat both local versions. For example, web 7, cache
                        // 6 and resources 5 triggers a download, while web 6 with cache 6 reports
                        // that no update is available.
                        if (webversion > localCacheVersion && webversion > resourcesVersion)
                        {
                            UpdatingText = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/LoadingSensorsFromWeb").InnerText;
                            httpUpdateLocalCacheSensorList.UpdateLocalCacheSensorListFromWeb();
                            localCacheVersion = localCacheSensorListReader.GetVersion();

                            // After the download the cache version is re-read; if it does not
                            // equal the web version, the update is treated as failed and the list
                            // is left unchanged.
                            if (localCacheVersion != webversion)
                            {
                                DebugHelper.ShowDebugMessageBox("Unknown update error. Cache version != webversion after update. cache version=" + localCacheVersion + " and webversion=" + webversion);
                                errorMsg = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Error/UnknownUpdate").InnerText;
                                updateResult = false;
                            }
                            else
                            {
                                SensorList sensorListTmp = localCacheSensorListReader.ReadLocalizedSensorList();
                                // The freshly cached list goes through the same force and storage
                                // filter as on construction.
                                sensorList = getApplicableSensors(sensorListTmp);
                                SensorListSource = "C";
                                SensorListVersion = webversion;
                                FirePropertyChanged("ContainsSensors");
                                FirePropertyChanged("SensorList");
                            }
                        }
                        else
                        {
                            updateResult = null;
                        }
                    }
                    catch (System.Net.WebException exp)
                    {
                        // A WebException is reported as a missing internet connection; any other
                        // exception falls to the next handler and is reported as an unknown update
                        // error.
                        errorMsg = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Error/NoInternetConnection").InnerText;
                        DebugHelper.ShowDebugMessageBox(exp.Message + " " + exp.StackTrace);
                        updateResult = false;
                    }
                    catch (Exception exp)
                    {
                        errorMsg = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Error/UnknownUpdate").InnerText;
                        DebugHelper.ShowDebugMessageBox(exp.Message + " " + exp.StackTrace);
                        updateResult = false;
                    }

                    string messageBoxText = null;
                    string messageBoxCaption = null;
                    MessageBoxImage messageBoxImage = MessageBoxImage.None;

                    // Maps the three outcomes to localized texts: success and no-update use an
                    // information icon, and an error shows errorMsg with an error icon.
                    if (updateResult != null && updateResult == true)
                    {
                        messageBoxText = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/LoadingSensorsFromWebSuccessfull").InnerText;
                        messageBoxCaption = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/LoadingSensorsFromWebSuccessfullCaption").InnerText;
                        messageBoxImage = MessageBoxImage.Information;
                    }
                    else if (updateResult != null && updateResult == false)
                    {
                        messageBoxText = errorMsg;
                        messageBoxCaption = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Error/LoadingSensorsFromWebCaption").InnerText;
                        messageBoxImage = MessageBoxImage.Error;
                    }
                    else if (updateResult == null)
                    {
                        messageBoxText = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/LoadingSensorsFromWebNoUpdateAvailable").InnerText;
                        messageBoxCaption = Localization.Instance.DataProvider.Document.SelectSingleNode(Localization.Instance.DataProvider.XPath + "/Page2/Label/LoadingSensorsFromWebNoUpdateAvailableCaption").InnerText;
                        messageBoxImage = MessageBoxImage.Information;
                    }
                    // BeginInvoke does not wait for the box to close, so UpdateInProgress is
                    // reset, and the lock released, while the message may still be showing.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate()
                    {
                        System.Windows.MessageBox.Show(messageBoxText, messageBoxCaption, MessageBoxButton.OK, messageBoxImage);
                    });

                    UpdateInProgress = false;
                }
            });

            mythread.Start();
        }

        /// <summary>
        /// IIt is just some text to be displayed
        /// </summary>
        public string UpdatingText
        {
            // The update thread sets this to localized status texts taken from the Page2/Label
            // section.
            get { return myUpdatingText; }
            set
            {
                myUpdatingText = value;
                FirePropertyChanged("UpdatingText");
            }
        }

        private string myUpdatingText = "";

    }
}
