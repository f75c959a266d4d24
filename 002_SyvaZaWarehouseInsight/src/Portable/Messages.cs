using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable
{
    internal class Messages
    {
        /// <summary>
        /// Used to show a popup message
        /// </summary>
        /// <param name="message">String with a message to show. You can use \n for line break</param>
        /// <returns></returns>
        public static async Task ShowMessage(Object page, string message)
        {
            string title = TranslationManager.Instance.GetTranslation("dialog_message_title");
            message = message.Replace(@"\n", System.Environment.NewLine);

            await Messages.ShowMessage(page, title, message);
        }

        /// <summary>
        /// Used to show a popup message
        /// </summary>
        /// <param name="message">String with a message to show. You can use \n for line break</param>
        /// <param name="title">Title of the message</param>
        /// <returns></returns>
        public static async Task ShowMessage(Object page, string title, string message)
        {
            // With no page given, the alert goes to the application's main page; a non-null page
            // must be a Xamarin.Forms Page or the cast throws.
            if (page == null)
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, TranslationManager.Instance.GetTranslation("btn_ok"));
            else
                await ((Page)page).DisplayAlert(title, message, TranslationManager.Instance.GetTranslation("btn_ok"));
        }

        /// <summary>
        /// Used to show an error message
        /// </summary>
        /// <param name="message">String with a message to show. You can use \n for line break</param>
        /// <returns></returns>
        public static async Task ShowError(Object page, string message)
        {
            string title = TranslationManager.Instance.GetTranslation("dialog_err_title");
            // Same literal backslash-n replacement as ShowMessage; the three-argument overload
            // does not do it.
            message = message.Replace(@"\n", System.Environment.NewLine);

            await Messages.ShowError(page, title, message);
        }

        /// <summary>
        /// Used to show an error message
        /// </summary>
        /// <param name="message">String with a message to show. You can use \n for line break</param>
        /// <param name="title">Title of the message</param>
        /// <returns></returns>
        public static async Task ShowError(Object page, string title, string message)
        {
            // Same fallback to the main page as ShowMessage; only the title differs.
            if (page == null)
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, TranslationManager.Instance.GetTranslation("btn_ok"));
            else
                await ((Page)page).DisplayAlert(title, message, TranslationManager.Instance.GetTranslation("btn_ok"));
        }
    }
}
