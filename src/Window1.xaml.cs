/*
 * Shows prompts for a background autorun worker and reports back which button the user pressed.
 * The constructor picks a resource-key language prefix, then starts a thread that gives myCallback
 * to Autorun and calls StartAutorun. On each callback, the request is stored in static fields and
 * UpdateWindow runs on the UI thread. For types other than WINDOW_MODAL and
 * WINDOW_MODAL_NO_DISPLAY, the worker then polls until a click handler records 1 or 2. After
 * StartAutorun returns, the worker closes the window, and a message hook meanwhile answers the
 * registered QueryCancelAutoPlay message.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Threading;
using VCUtility;

using AutorunBL;


namespace AutorunUI
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
        public delegate void CloseMainApp();
        public delegate void UpdateWindowControls();
        /// <summary>
        /// The worker writes these statics before its blocking Dispatcher.Invoke, and UpdateWindow
        /// reads them on the UI thread during that call, so each update sees one consistent
        /// request.
        /// </summary>
        private static int g_iMessage = 0;
        private static int g_iType = 0;
        private static int g_iButtons = 0;
        private static int g_iDiscNum = 0;
        /// <summary>
        /// Zero means no click yet; button1_Click sets 1 and button2_Click sets 2, and myCallback
        /// returns this value to Autorun.
        /// </summary>
        private static int g_iButtonClicked = 0;

        /// <summary>
        /// RegisterWindowMessage gives the same id for the same string in every process, so the
        /// shell and this window agree on the message number.
        /// </summary>
        public static int g_iQueryCancelAutoPlay = RegisterWindowMessage("QueryCancelAutoPlay");
        public const int MSGFLT_ADD = 1;
        /// <summary>
        /// Static initializers run in textual order, so g_iQueryCancelAutoPlay is already
        /// registered here; MSGFLT_ADD lets that message pass the message filter of this process,
        /// and the result is only stored.
        /// </summary>
        public static bool g_bReturn = ChangeWindowMessageFilter((uint)g_iQueryCancelAutoPlay, MSGFLT_ADD);
        /// <summary>
        /// Prefix for every resource key built in UpdateWindow, such as "de_de"; SelectLanguage
        /// sets it.
        /// </summary>
        private string sLangReg;

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string msgString);

        [DllImport("user32", SetLastError = true)]
        public static extern bool ChangeWindowMessageFilter(uint message, uint dwFlag);

        public Window1()
        {
            InitializeComponent();

            // Must run before the worker starts, because the first callback's UpdateWindow builds
            // keys from sLangReg.
            SelectLanguage();

            Thread oThread = new Thread(new ThreadStart(AutorunBLProc));
            // A background thread, so closing the window ends the process even while the worker
            // waits for a click.
            oThread.IsBackground = true;
            oThread.Start();
        }


        /// <summary>
        /// Lowercases the culture folder name and maps it to a key prefix, folding regional
        /// variants together, e.g. "FR-CA" becomes "fr-ca" and then "fr_fr"; any culture not listed
        /// falls back to "en_us".
        /// </summary>
        public void SelectLanguage()
        {
            string sLocalCulture = VCCommonFunc.Instance.CultureFolder;
            sLocalCulture = sLocalCulture.ToLowerInvariant();
            switch (sLocalCulture)
            {
                case "de-de":
                    sLangReg = "de_de";
                    break;
                case "en-us":
                case "en-gb":
                case "en-ca":
                    sLangReg = "en_us";
                    break;
                case "es-es":
                case "es-mx":
                    sLangReg = "es_es";
                    break;
                case "fr-fr":
                case "fr-ca":
                    sLangReg = "fr_fr";
                    break;
                case "it-it":
                    sLangReg = "it_it";
                    break;
                case "ja-jp":
                    sLangReg = "ja_jp";
                    break;
                case "ko-kr":
                    sLangReg = "ko_kr";
                    break;
                case "nl-nl":
                    sLangReg = "nl_nl";
                    break;
                case "pl-pl":
                    sLangReg = "pl_pl";
                    break;
                case "pt-br":
                    sLangReg = "pt_br";
                    break;
                case "ru-ru":
                    sLangReg = "ru_ru";
                    break;
                case "zh-cn":
                    sLangReg = "zh_cn";
                    break;
                case "zh-tw":
                    sLangReg = "zh_tw";
                    break;
                case "th-th":
                    sLangReg = "th_th";
                    break;
                case "cs-cz":
                    sLangReg = "cs_cz";
                    break;
                case "el-gr":
                    sLangReg = "el_gr";
                    break;
                case "sk-sk":
                    sLangReg = "sk_sk";
                    break;
                case "hu-hu":
                    sLangReg = "hu_hu";
                    break;
                case "tr-tr":
                    sLangReg = "tr_tr";
                    break;
                case "ro-ro":
                    sLangReg = "ro_ro";
                    break;
                case "bg-bg":
                    sLangReg = "bg_bg";
                    break;
                default:
                    sLangReg = "en_us";
                    break;

            }
        }

        public void CloseApp()
        {
            this.Close();
        }

        public void UpdateWindow()
        {
            // Keys are prefix plus suffix, e.g. "it_it" + "_APP_TITLE" gives "it_it_APP_TITLE".
            string sLangLookup = sLangReg + "_APP_TITLE";
            textBlockTitle.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);

            // A message value matching no case leaves the previous message text in place.
            switch ((WindowMessage)g_iMessage)
            {
                case WindowMessage.WINDOW_MSG_0:
                    sLangLookup = sLangReg + "_AUTORUN_APP_MSG0";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;

                case WindowMessage.WINDOW_MSG_0_USB:
                    sLangLookup = sLangReg + "_AUTORUN_APP_MSG0_USB";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;

                case WindowMessage.WINDOW_MSG_1:
                    sLangLookup = sLangReg + "_AUTORUN_APP_MSG1";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;

                case WindowMessage.WINDOW_MSG_1_USB:
                    sLangLookup = sLangReg + "_AUTORUN_APP_MSG1_USB";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;
                case WindowMessage.WINDOW_DISC_PROMPT:
                    sLangLookup = sLangReg + "_AUTORUN_DISC_PROMPT";
                    // string.Format fills the resource string's format items with the disc number,
                    // so disc 2 puts "2" where the text holds its placeholder.
                    textBlockMessage.Text = string.Format(AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup), g_iDiscNum);
                    break;
                case WindowMessage.WINDOW_MSG_DVD_NOT_VALID:
                    sLangLookup = sLangReg + "_AUTORUN_DVD_NOT_VALID";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;
                case WindowMessage.WINDOW_MSG_DVD_NOT_VALID_USB:
                    sLangLookup = sLangReg + "_AUTORUN_DVD_NOT_VALID_USB";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;

                case WindowMessage.WINDOW_FAILED_START:
                    sLangLookup = sLangReg + "_AUTORUN_FAILED_START";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;

                case WindowMessage.WINDOW_OS_MISMATCH:
                    sLangLookup = sLangReg + "_AUTORUN_OS_MISMATCH";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;


                case WindowMessage.WINDOW_VC_UPGRADE_PROMPT:
                    sLangLookup = sLangReg + "_AUTORUN_VC_UPGRADE_PROMPT";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;
                case WindowMessage.WINDOW_WAIT:
                    sLangLookup = sLangReg + "_AUTORUN_WAIT";
                    textBlockMessage.Text = AutorunUI.Properties.Resources.ResourceManager.GetString(sLangLookup);
                    break;
                

            }

            string sLngBtn1,sLngBtn2;
            // Only YES_NO gets Yes/No captions; every other value gets OK/Cancel.
            if (g_iButtons == (int)WindowButtons.YES_NO)
            {
                sLngBtn1 = sLangReg + "_YES";
                sLngBtn2 = sLangReg + "_NO";
            }
            else
            {
                sLngBtn1 = sLangReg + "_OK";
                sLngBtn2 = sLangReg + "_CANCEL";
            }
            button1.Content = AutorunUI.Properties.Resources.ResourceManager.GetString(sLngBtn1);
            button2.Content = AutorunUI.Properties.Resources.ResourceManager.GetString(sLngBtn2);


            // YOK shows only button1; grid3 is hidden exactly when both buttons are hidden.
            switch ((WindowButtons)g_iButtons)
            {
                case WindowButtons.NO_BUTTONS:
                    button1.Visibility = Visibility.Hidden;
                    button2.Visibility = Visibility.Hidden;
                    grid3.Visibility = Visibility.Hidden;
                    break;
                case WindowButtons.YOK:
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Hidden;
                    grid3.Visibility = Visibility.Visible;
                    break;
                case WindowButtons.YES_NO:
                case WindowButtons.OK_CANCEL:
                    button1.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Visible;
                    grid3.Visibility = Visibility.Visible;
                    break;
                default:
                    button1.Visibility = Visibility.Hidden;
                    button2.Visibility = Visibility.Hidden;
                    grid3.Visibility = Visibility.Hidden;
                    break;
            }

            // WINDOW_MODAL_NO_DISPLAY still updates the text and buttons but hides the whole
            // window.
            if (g_iType == (int)WindowType.WINDOW_MODAL_NO_DISPLAY)
                Visibility = Visibility.Hidden;
            else
                Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Runs on the worker thread. DispatcherPriority.Send with Invoke blocks until UpdateWindow
        /// has finished on the UI thread. Modal types return at once, and the return value is 0
        /// because of the reset below. Other types block until a button sets 1 or 2.
        /// </summary>
        private int myCallback(WindowMessage iMessage, WindowType iType, WindowButtons iButtons, int iDiscNum)
        {

            g_iMessage = (int)iMessage;
            g_iType = (int)iType;
            g_iButtons = (int)iButtons;
            g_iDiscNum = iDiscNum;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new UpdateWindowControls(UpdateWindow));

            g_iButtonClicked = 0; //Required to prevent from exiting from loop below.
            if (iType != WindowType.WINDOW_MODAL && iType != WindowType.WINDOW_MODAL_NO_DISPLAY)
            {
                // The flag is checked once a second, so the click reaches Autorun up to about a
                // second after it happens.
                while (g_iButtonClicked == 0)
                {
                    Thread.Sleep(1000);
                }
            }

            return g_iButtonClicked;
        }

        /// <summary>
        /// Runs the whole autorun flow on the worker thread; StartAutorun blocks while it drives
        /// the window through myCallback.
        /// </summary>
        public void AutorunBLProc()
        {
            Autorun oAutorun = new Autorun(new WindowCallback(this.myCallback));
            oAutorun.StartAutorun();

            // Close must run on the UI thread that owns the window, so it is marshalled there once
            // the flow has ended.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new CloseMainApp(CloseApp));
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Ends myCallback's wait loop with result 1.
            g_iButtonClicked = 1;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Ends myCallback's wait loop with result 2.
            g_iButtonClicked = 2;
        }

        /// <summary>
        /// The HWND exists only from this point, so the hook cannot be added in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook makes WndProc see raw Win32 messages before WPF handles them.
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            hwndSource.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The shell sends this registered message to the foreground window, and a nonzero
            // reply asks it to cancel AutoPlay.
            if (msg == g_iQueryCancelAutoPlay)
            {
                handled = true;
                return (IntPtr)1;
            }
            else
            {
                // Every other message is left unhandled, so WPF processes it as usual.
                handled = false;
                return (IntPtr)0;
            }
        } 


    

	}
}
