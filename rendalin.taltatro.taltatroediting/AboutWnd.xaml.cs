/*
 * Backs an about window whose properties read the entry assembly's name, version and attributes on
 * each access. The version's Build and Revision numbers are turned into a build date and into a
 * count of days past a fixed start day. The OK button and the Escape key both close the window.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace rendalin.taltatro.taltatroediting
{
    /// <summary>
    /// Interaction logic for AboutWnd.xaml
    /// </summary>
    public partial class AboutWnd : Window
    {

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductNameStr { get { return Assembly.GetEntryAssembly().GetName().Name; } }


        /// <summary>
        /// Assembly version
        /// </summary>
        public Version AssemblyVersion { get { return Assembly.GetEntryAssembly().GetName().Version; } }


        /// <summary>
        /// Build version
        /// </summary>
        public int BuildVersion
        {
            get
            {
                // The span between the two fixed dates is 5114 days, so a Build number of 5200
                // yields 86.
                TimeSpan lDummyTS = new DateTime(2014, 01, 01) - new DateTime(2000, 01, 01);
                return AssemblyVersion.Build - (int)lDummyTS.TotalDays;
            }
        }


        /// <summary>
        /// Build datetime
        /// </summary>
        public DateTime BuildDate { get { return new DateTime(2000, 01, 01) + TimeSpan.FromDays(AssemblyVersion.Build) + TimeSpan.FromSeconds(AssemblyVersion.Revision * 2); } }


        /// <summary>
        /// Copyright info
        /// </summary>
        public string CopyrightStr
        {
            get
            {
                // Attributes are fetched again on every read, with inherited ones included.
                var lAttrs = Assembly.GetEntryAssembly().GetCustomAttributes(true);
                AssemblyCopyrightAttribute lAssemblyCopyrightAttr = lAttrs.FirstOrDefault(aAttr => aAttr is AssemblyCopyrightAttribute) as AssemblyCopyrightAttribute;
                AssemblyCompanyAttribute lAssemblyCompanyAttr = lAttrs.FirstOrDefault(aAttr => aAttr is AssemblyCompanyAttribute) as AssemblyCompanyAttribute;

                if (lAssemblyCopyrightAttr != null && lAssemblyCompanyAttr != null)
                    return string.Format("{0} {1}.", lAssemblyCopyrightAttr.Copyright, lAssemblyCompanyAttr.Company);

                return string.Empty;
            }
        }


        public AboutWnd()
        {
            InitializeComponent();
        }


        private void m_tOkBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is checked in the preview phase, so focused controls do not see Escape
            // first.
            if (e.Key == Key.Escape)
                this.Close();
        }
    }
}
