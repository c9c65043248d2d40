/*
 * About dialog that fills in the third-party notice, the license line and the version read from
 * this assembly at run time. Its buttons close it or launch the product web site.
 */
using System;
using System.Windows;

namespace DatabaseNoteTaker.Dialogs
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            thirdPartyLicenseInfo.Text = "This product includes the following software:\r\n" +
                
                  "MarkdownSharp, Copyright (c) 2009 - 2011 Alex Sample\r\n" +
                "MarkdownSharp, Copyright (c) 2004 Jordan Example\r\n" +
                    
                  "Markdown.NET, Copyright (c) 2004-2009 Casey Placeholder";

            

            theVersion.Content = "v" + typeof(About).Assembly.GetName().Version;
            licenseInfo.Content = "Software is free to use. Not free to distribute or modify.";
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void webSiteButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.product-site.example");
        }
    }
}
