/*
 * Sets up the app's navigation shell and registers a named route to the login page.
 */
using FacebookLivePrinter.Pages;

namespace FacebookLivePrinter
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// With the route registered, code can navigate to "PageDangNhap" by name through Shell
        /// navigation.
        /// </summary>
        public AppShell()
        {
            InitializeComponent();
            
            // Register route for login page
            Routing.RegisterRoute("PageDangNhap", typeof(PageDangNhap));
        }
    }
}
