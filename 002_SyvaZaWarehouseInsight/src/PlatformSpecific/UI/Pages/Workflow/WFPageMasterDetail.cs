/*
 * Shows a workflow as a master-detail screen pushed onto a navigation stack and lets the caller
 * await its closing. ShowApplicationScreen pushes the page and returns a task that completes with
 * true when a back press pops it. The portrait workflow page sits in the detail, wrapped in its
 * own navigation page, and the menu page, built with that same portrait page, is the master. Back
 * handling is attached on appearing and detached on disappearing.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class WFPageMasterDetail : MasterDetailPage
    {
        /// <summary>
        /// Completed by the back handler; this is the task the caller of ShowApplicationScreen
        /// awaits.
        /// </summary>
        public TaskCompletionSource<bool> _tcs;

        protected IWorkflowPage _previousPage;

        public WorkflowMenuPage MenuPage { get; set; }

        public WFPageMasterDetail(TaskCompletionSource<bool> tcs, string workflowName, System.Collections.Generic.Dictionary<string, object> startingContext, IWorkflowPage previousPage)
        {
            // Exceptions are shown by the error helper and not rethrown, so the page is still
            // created and pushed.
            try
            {
                _tcs = tcs;
                NavigationPage.SetHasNavigationBar(this, false);
                _previousPage = previousPage;

                var portraitPage = new WFPagePortrait(workflowName, startingContext, this);
                MenuPage = new WorkflowMenuPage(portraitPage, workflowName, this);

                Master = MenuPage;
                Detail = new NavigationPage(portraitPage);
                // The configured number is cast straight to the enum, so it selects the
                // MasterBehavior member with that value.
                MasterBehavior = (MasterBehavior)Portable.ConfigManager.Instance.MenuBehavior;
            }
            catch (System.Exception exError)
            {
                PlatformSpecific.Helpers.WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMasterDetailPage", exError, true);
            }
        }


        #region Custom back button code
        public event System.EventHandler OnBackPressed;

        protected override bool OnBackButtonPressed()
        {
            OnBackPressed?.Invoke(this, System.EventArgs.Empty);
            // Returning true stops the default back navigation, so the subscribers decide what a
            // back press does.
            return true;
        }

        private async void WFPageMasterDetail_OnBackPressed(object sender, System.EventArgs e)
        {
            OnBackPressed -= WFPageMasterDetail_OnBackPressed;
            await Navigation.PopAsync(Portable.ConfigManager.Instance.ShowPageAnimations);
            // The handler removes itself before the pop, so a second back press cannot pop again
            // or set the result twice.
            _tcs.SetResult(true);
        }
        #endregion

        public static Task<bool> ShowApplicationScreen(INavigation navigation, string workflowName, System.Collections.Generic.Dictionary<string, object> startingContext, IWorkflowPage previousPage)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The push is not awaited, so the returned task tracks the page closing, not the push.
            navigation.PushAsync(new WFPageMasterDetail(tcs, workflowName, startingContext, previousPage), Portable.ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Attaching on each appearance restores the handler after it detached itself or the
            // page was hidden.
            OnBackPressed += WFPageMasterDetail_OnBackPressed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing a handler that is not attached does nothing, so this is harmless after the
            // handler has already removed itself.
            OnBackPressed -= WFPageMasterDetail_OnBackPressed;
        }
    }
}
