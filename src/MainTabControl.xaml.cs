/*
 * Picks the starting tab from the DataContext's start page, can replace the About tab's header
 * text, and slides a highlight bar under whichever tab is selected. OnLoaded runs once and expects
 * DataContext to already be a ConfigParameters. The selection handler reuses one storyboard
 * animation, starting from its previous target and timing the move by the number of tabs crossed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ManagedWpfUI
{
    /// <summary>
    /// Interaction logic for MainTabControl.xaml
    /// </summary>
    public partial class MainTabControl : UserControl
    {
        private ConfigParameters configParams;

        public MainTabControl()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The explicit cast throws if DataContext holds another type.
            configParams = (ConfigParameters)this.DataContext;
            switch(configParams.StartPage)
            {
              case ConfigDialogPage.ABOUT_PAGE:
                  this.tabItemAbout.IsSelected = true;
                  break;
              case ConfigDialogPage.CAPTIVE_PAGE:
                  this.tabItemCaptive.IsSelected = true;
                  break;
              case ConfigDialogPage.POLICY_PAGE:
                  this.tabItemPolicy.IsSelected = true;
                  break;
              // The default page falls through to the profile tab.
              case ConfigDialogPage.DEFAULT_PAGE:
              case ConfigDialogPage.PROFILE_PAGE:
                  this.tabItemProfile.IsSelected = true;
                  break;
              case ConfigDialogPage.SETTINGS_PAGE:
                  this.tabItemDebug.IsSelected = true;
                  break;
              case ConfigDialogPage.SYSTEM_PAGE:
                  this.tabItemSystem.IsSelected = true;
                  break;
              case ConfigDialogPage.TRAFFIC_PAGE:
                  this.tabItemControl.IsSelected = true;
                  break;
              default:
                  // Only logs here, so the tab selected by the XAML stays selected.
                  Logger.Instance.LoggerError("Unknown StartPage!");
                  break;
            }

            if(!String.IsNullOrWhiteSpace(configParams.AboutNameOverwrite))
            {
                // The first TextBlock found by a depth-first search of the header panel gets the
                // override text.
                var tb = FindVisualChild<TextBlock>(this.tabItemAbout.Header as StackPanel);
                if (tb != null)
                    tb.Text = configParams.AboutNameOverwrite;
            }
            
            // Unsubscribing keeps a later Loaded event, such as after re-adding the control to the
            // tree, from resetting the selected tab.
            this.Loaded -= OnLoaded;
        }

        // handle animation of colored move border moving from tabitem to tabitem
        private void mainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // set animation factors and start animation
            var storyboard = (Storyboard)this.Resources["TabItemSelectionChangedPanelMove"];
            if (storyboard == null)
                return;

            foreach(var tl in storyboard.Children)
            {
                if(tl.Name == "TabItemSelectionChangedPanelMoveAnimation")
                {
                    // determine target animation values
                    DoubleAnimation da = tl as DoubleAnimation;
                    // The previous target becomes the new start, so the bar moves from where it
                    // last stopped.
                    da.From = da.To;

                    double to = 0.0;
                    // The target offset is the summed width of all tabs before the selected one;
                    // widths 100 and 120 with index 2 give 220.
                    for (int i=0; i < this.mainTabControl.SelectedIndex; i++)
                    {
                        to += ((TabItem)this.mainTabControl.Items[i]).ActualWidth;
                    }

                    da.To = to;

                    // determine & calculate animation time
                    var animationSpaceDistanceForward = da.To.GetValueOrDefault() - da.From.GetValueOrDefault();
                    // The first tab's width is the unit; a distance of -220 with a first width of
                    // 100 gives 2.2, which rounds to 2, for 300 ms. A zero distance gives a zero
                    // duration.
                    int numMovedTabItemsForward = (int)Math.Round(Math.Abs(animationSpaceDistanceForward / ((TabItem)this.mainTabControl.Items[0]).ActualWidth));
                    da.Duration = new Duration(new TimeSpan(0, 0, 0, 0, (numMovedTabItemsForward * 150))); // 150 ms per TabItem
                }
            }
        }
        
        private T FindVisualChild<T>(DependencyObject parent) where T: DependencyObject
        {
            for(int i=0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Each child is tested before its own children, so the search is depth-first in
                // child order.
                if(child != null && child is T)
                {
                    return (T)child;
                }

                var childSub = FindVisualChild<T>(child);
                if(childSub != null)
                {
                    return childSub;
                }
            }

            // No matching descendant yields null.
            return null;
        }
    }
}
