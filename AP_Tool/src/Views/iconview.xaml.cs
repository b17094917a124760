/*
 * Lists the icon table's keys as sorted names, next to fixed descriptive properties for the
 * element. The constructor fills and sorts the list before making itself the data context, so the
 * XAML binds straight to these properties.
 */
using Zallevia.Theme.Icons;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AP_Tool.Views
{
    /// <summary>
    /// Interaction logic for iconview.xaml
    /// </summary>
    public partial class IconView : UserControl
    {
        public IconView()
        {
            InitializeComponent();

            Icons = ControlIcons.GetIconTable().Keys.ToList();
            // The default string comparer sorts the names in culture-aware alphabetical order.
            Icons.Sort();

            // Set only after Icons is filled: nothing raises change notices, so assigning Icons
            // later would not refresh bindings.
            DataContext = this;

        }

        public string TypeOfElement
        {
            get
            {
                return "Miscellaneous";
            }
        }

        public string NameOfElement
        {
            get
            {
                return "IconFont";
            }
        }

        public string Description
        {
            get
            {
                return "-";
            }
        }

        public string Assembly
        {
            get
            {
                return "Zallevia.Theme.dll";
            }
        }

        public string Link
        {
            get
            {
                return "https://wiki.example/cb/wiki/11310";
            }
        }

        public bool CreateTestImage
        {
            get
            {
                return false;
            }
        }

        public List<string> Icons { get; set; }

    }
}
