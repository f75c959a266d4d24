/*
 * Adds header, content and footer areas to the base page's stackLayout, after InitPageBase has
 * placed that stack in the scrolling absolute layout. The constructor does nothing, so a derived
 * page has to call InitializeContent itself. Exceptions are reported through
 * WMDMExceptionHandle.ShowErrorMessage.
 */
using System;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages
{
    public class NavPage : WMDMNavigationPageBase
    {
        public StackLayout StackLayoutHeader = new StackLayout();
        public StackLayout StackLayoutContent = new StackLayout();
        public StackLayout StackLayoutFooter = new StackLayout();
        public StackLayout StackLayoutMenu = new StackLayout();
        public NavPage()
        {
        }

        /// <summary>
        /// Header stays at the top, content expands into the spare height and footer sits at the
        /// bottom. The areas are added in that order after the base layout is built.
        /// </summary>
        protected void InitializeContent()
        {
            try
            {
                InitPageBase();
                StackLayoutHeader.VerticalOptions = LayoutOptions.Start;
                StackLayoutContent.VerticalOptions = LayoutOptions.FillAndExpand;
                StackLayoutFooter.VerticalOptions = LayoutOptions.End;

                stackLayout.Children.Add(StackLayoutHeader);
                stackLayout.Children.Add(StackLayoutContent);
                stackLayout.Children.Add(StackLayoutFooter);
            }
            catch (Exception E)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "NavPage", E, true);
            }
        }
    }
}
