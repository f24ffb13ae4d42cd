/*
 * Shows modal alert popups: error, message and success notices that only await dismissal, and
 * questions that return the user's choice. Each method builds an anonymous binding context of
 * translated texts and visibility flags for a new AlertPopup, pushes it through PopupNavigation,
 * then awaits a TaskCompletionSource that the popup's OnResult event completes. The shared field
 * is replaced on every call, so each method works through a local copy tied to its own popup.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Popups;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Mobile
{
    public class AlertService : IAlertService
    {
        /// <summary>
        /// Every call replaces this source. Each popup's handler and its caller's await keep the
        /// source created for that call, so a result from an earlier popup completes only its own
        /// caller's task.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        public async Task ShowError(string message)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            // Notice popups set confirmHide true and messageHide false with no reject text, while
            // the question methods flip both flags and add rejectButtonText.
            var alertPopupDataContext = new {
                confirmButtonText = App.TranslationService.Translate("OK"), confirmHide = true,
                message = message, messageHide = false, title = App.TranslationService.Translate("Error") };
            AlertPopup popup = new AlertPopup() { BindingContext = alertPopupDataContext };

            // The handler captures this local, not the field, so a later call that reassigns the
            // field cannot redirect this popup's result.
            var taskCompletionSource = _taskCompletionSource;
            // TrySetResult keeps only the first result and ignores any later raise of OnResult for
            // the same popup.
            popup.OnResult += (result) => { taskCompletionSource.TrySetResult(result); };

            // Exceptions from pushing or awaiting are swallowed, so callers of the notice methods
            // never see a failure.
            try
            {
                await PopupNavigation.Instance.PushAsync(popup);

                // The call resumes only once the popup raises OnResult; the returned bool is
                // discarded for notices.
                var result = await taskCompletionSource.Task;
            }
            catch (Exception)
            {
            }
        }       
        public async Task ShowMessage(string title, string message)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
        
            var alertPopupDataContext = new {
                confirmButtonText = App.TranslationService.Translate("OK"), confirmHide = true,
                message = message, messageHide = false, title = App.TranslationService.Translate(title) };
        AlertPopup popup = new AlertPopup() { BindingContext = alertPopupDataContext };

            var taskCompletionSource = _taskCompletionSource;
            popup.OnResult += (result) => { taskCompletionSource.TrySetResult(result); };

            try
            {
                await PopupNavigation.Instance.PushAsync(popup);

                var result = await taskCompletionSource.Task;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The caller's button texts are translated as keys, and the title is the translated
        /// "Question" key.
        /// </summary>
        public async Task<bool> ShowQuestion(string question, string rejectButtonText, string confirmButtonText)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            var alertPopupDataContext = new {
                rejectButtonText = App.TranslationService.Translate(rejectButtonText), confirmButtonText = App.TranslationService.Translate(confirmButtonText), confirmHide = false,
                message = question, messageHide = true, title = App.TranslationService.Translate("Question") };
            AlertPopup popup = new AlertPopup() { BindingContext = alertPopupDataContext };

            var taskCompletionSource = _taskCompletionSource;
            popup.OnResult += (result) => { taskCompletionSource.TrySetResult(result); };

            // There is no try/catch here, so an exception from PushAsync reaches the caller.
            await PopupNavigation.Instance.PushAsync(popup);

            // Returns whatever bool the popup passed to OnResult for this call.
            return await taskCompletionSource.Task;
        }
        public async Task ShowSuccess(string message)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            var alertPopupDataContext = new {
                confirmButtonText = App.TranslationService.Translate("OK"), confirmHide = true,
                message = message, messageHide = false, title = App.TranslationService.Translate("Success") };
            AlertPopup popup = new AlertPopup() { BindingContext = alertPopupDataContext };
            var taskCompletionSource = _taskCompletionSource;
            popup.OnResult += (result) => { taskCompletionSource.TrySetResult(result); };

            try
            {
                await PopupNavigation.Instance.PushAsync(popup);

                var result = await taskCompletionSource.Task;
            }
            catch (Exception)
            {
            }
        }
      /// <summary>
      /// Works like ShowQuestion, with the reject and confirm texts fixed to the translated "No"
      /// and "Yes" keys.
      /// </summary>
      public async Task<bool> ShowYesNoQuestion(string question)
        {
            _taskCompletionSource = new TaskCompletionSource<bool>();
            var alertPopupDataContext = new {
                rejectButtonText = App.TranslationService.Translate("No"), confirmButtonText = App.TranslationService.Translate("Yes"), confirmHide = false,
                message = question, messageHide = true, title = App.TranslationService.Translate("Question") };

                AlertPopup popup = new AlertPopup() { BindingContext = alertPopupDataContext };

            var taskCompletionSource = _taskCompletionSource;
            popup.OnResult += (result) => { taskCompletionSource.TrySetResult(result); };

            await PopupNavigation.Instance.PushAsync(popup);

            // Completes only after this popup raises OnResult, whatever calls start in the
            // meantime.
            return await taskCompletionSource.Task;
        }
    }
}
