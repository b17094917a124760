using AP_Tool.Helper;
using AP_Tool.ViewModels;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the label reflects
            // how the process runs, not the operating system.
            this.AP_Tool_Name.Content = "AP__Tool (" + (IntPtr.Size == 4 ? "32-bit" : "64-bit") + " version)";
            this.Disclaimer.Text = "THE SOFTWARE IS PROVIDED “AS IS”, WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE SOFTWARE.";
            this.Disclaimer.TextWrapping = TextWrapping.Wrap;
            DateTime dt = GenericHelpers.GetBuildDateTime(Assembly.GetExecutingAssembly());
            this.Copyright.Content = "© Copyright " + GenericHelpers.GetBuildDateTime(Assembly.GetExecutingAssembly()).ToString("yyyy") + ", Zallevia SE & Co. KG. All rights reserved.";
            this.Version.Content = "Version:\t\t" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            this.ReleaseDate.Content = "Release date:\t" + GenericHelpers.GetBuildDateTime(Assembly.GetExecutingAssembly()).ToString("yyyy-MM-dd");
        }
    }
}
