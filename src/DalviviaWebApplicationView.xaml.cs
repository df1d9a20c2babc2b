/*
 * Hosts a Windows Forms web browser inside a WPF dialog and links it to
 * DalviviaWebApplicationViewModel, which does the navigation and all server calls. The constructor
 * registers the view on the view model, hands over the browser and starts navigation. Each
 * finished page load asks the view model to check whether the Continue button can be enabled.
 * Continue downloads the project and closes with a true DialogResult. Any other close reverts the
 * unit changes, and every close stops the view model's polling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.ComponentModel;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Interaction logic for DalviviaWebApplicationView.xaml
    /// </summary>
    public partial class DalviviaWebApplicationView : Window, IWebApplicationView
    {
        private System.Windows.Forms.WebBrowser webBrowser;
        private DalviviaWebApplicationViewModel dalviviaVM;

        /// <summary>
        /// The argument must be a DalviviaWebApplicationViewModel. The view registers itself on it
        /// before the browser exists, and StartToNavigate runs last because it needs both the view
        /// and Browser in place. Any failure is rethrown as an ApplicationException that carries
        /// only the original message.
        /// </summary>
        public DalviviaWebApplicationView(object webApplicationViewModel)
        {
            this.DataContext = webApplicationViewModel;

            (this.DataContext as DalviviaWebApplicationViewModel).DalviviaWebApplicationView = this;

            InitializeComponent();

            try
            {
                this.FormHost.Child = webBrowser;

                webBrowser = new System.Windows.Forms.WebBrowser();
                webBrowser.ScriptErrorsSuppressed = true;

                this.FormHost.Child = webBrowser;

                webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;

                dalviviaVM = webApplicationViewModel as DalviviaWebApplicationViewModel;
                dalviviaVM.Browser = webBrowser;
                this.SetWindowSize();
                this.dalviviaVM.StartToNavigate();
            }
            catch (Exception exc)
            {
                throw new ApplicationException(exc.Message);
            }
        }

        public void NavigateToAddress()
        {
            // Called from the login polling as well, so the browser is driven on its own thread.
            this.Dispatcher.Invoke(() => this.webBrowser.Navigate(new Uri(this.dalviviaVM.Address), string.Empty, null, "Content-Type: application/x-www-form-urlencoded"));
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            this.dalviviaVM.DownloadProject();
            // DialogResult is set to true before Close so that Window_Closing sees it and skips
            // RevertAhuChanges.
            DialogResult = true;
            this.Close();
        }

		private void CancelB_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancel, the title bar close button or any other close leaves DialogResult null or
            // false. In those cases the airflow and pressure values posted for an opened unit are
            // restored.
            if(DialogResult == null || DialogResult == false)
            {
                this.dalviviaVM.RevertAhuChanges();
            }

            // cleanup web browser
            if (this.webBrowser != null)
            {
                this.webBrowser = null;
            }

            this.dalviviaVM.TerminateTasks();
        }

        /// <summary>
        /// Each completed page load restarts the calculation check, so Continue can only become
        /// enabled after a results page has loaded.
        /// </summary>
        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            dalviviaVM.Browser = this.webBrowser;
            this.dalviviaVM.EnableContinueButton();
        }

        /// <summary>
        /// Maximizes when any attached screen is smaller than the 1200x800 window.
        /// </summary>
        private void SetWindowSize()
        {
            // Checks every attached screen. A single screen smaller than the window in either
            // dimension is enough to maximize it.
            foreach (Screen scn in Screen.AllScreens)
            {
                if (scn.Bounds.Width < this.window.Width || scn.Bounds.Height < this.window.Height)
                {
                    this.window.WindowState = WindowState.Maximized;
                }
            }
        }
    }
}
