/*
 * Builds each dialog by creating a frame of DialogWidth with DialogBoxBuilder, adding titles,
 * texts, check boxes, inputs and buttons, and handing it to DialogBoxManager through Queue with a
 * priority. The Spawn methods return that frame at once, before the manager shows it. Main-thread
 * work and notifications go through two static concurrent queues that Update drains each frame.
 * Update runs every queued action, then spawns at most one notification, and only while none is
 * held. A notification gets a default icon from its colour style and the requested lifetime.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuavaVex.Services;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace MenuHandling.DialogBoxes
{
    /// <summary>
    /// Builds the program's dialogs with DialogBoxBuilder and queues them in DialogBoxManager,
    /// which shows one at a time. Notifications are short-lived frames shown one after another;
    /// they may be queued from any thread.
    /// </summary>
    public class DialogBoxHandler : SingletonMonoBehaviour<DialogBoxHandler>
    {
        private const int DialogWidth = 600;
        private const int NotificationWidth = 400;
        private const float DefaultNotificationSeconds = 5f;

        public Transform dialogBoxConfirmationSpawnLocation;
        public Transform notificationSpawnLocation;

        /// <summary>
        /// Actions queued from any thread and run by Update on the main thread, where the dialog
        /// frames are built.
        /// </summary>
        private static readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Pending notifications with their text, lifetime, optional icon and colour style; they
        /// are static, so they can be queued before or without an instance.
        /// </summary>
        private static readonly ConcurrentQueue<(string text, float seconds, Sprite icon, ColorStyleNames color)> notificationQueue =
            new ConcurrentQueue<(string, float, Sprite, ColorStyleNames)>();

        private readonly UIBuilder notificationBuilder = new UIBuilder();
        /// <summary>
        /// The notification now shown; while it is not null, no further notification is dequeued.
        /// </summary>
        private UIBuilderFrame currentNotification;

        private void Update()
        {
            // All queued actions run in the same frame, in the order they were queued.
            while (mainThreadActions.TryDequeue(out var action))
            {
                action();
            }

            // Only one notification leaves the queue per Update, so a burst of notifications is
            // shown one after another rather than stacked.
            if (currentNotification == null && notificationQueue.TryDequeue(out var notification))
            {
                currentNotification = SpawnNotification(notification.text, notification.seconds, notification.icon, notification.color);
            }
        }

        public static UIBuilderFrame SpawnConfirmationDialog(string title, string text, string okButtonText, Action okAction = null, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
        {
            // The builder calls come right after SpawnDefaultFrame and before Queue, in the order
            // the elements should appear.
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnText(text);
            DialogBoxBuilder.AddButtons(new List<ButtonInfo> { new ButtonInfo(okButtonText, buttonType.active, okAction) });
            // Returns the frame as soon as it is queued; the manager decides when it appears.
            return Queue(frame, priority);
        }

        public static UIBuilderFrame SpawnConfirmationDialog(LocalizedString title, LocalizedString text, LocalizedString okButtonText = null)
        {
            // With no button text given, the shared default OK text is used.
            okButtonText ??= SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultOKText;
            return SpawnConfirmationDialog(title.GetLocalizedString(), text.GetLocalizedString(), okButtonText.GetLocalizedString());
        }

        public static UIBuilderFrame SpawnConfirmationDialogWithHeader(string title, string header, string text, string okButtonText, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
        {
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnHeader(header);
            DialogBoxBuilder.SpawnText(text);
            DialogBoxBuilder.AddButtons(new List<ButtonInfo> { new ButtonInfo(okButtonText, buttonType.active, null) });
            return Queue(frame, priority);
        }

        /// <summary>
        /// Spawns a confirmation dialog from any thread; the task completes with the frame once it
        /// has been built on the main thread.
        /// </summary>
        public static Task<UIBuilderFrame> SpawnConfirmationDialogAsync(string title, string text, Action<UIBuilderFrame> onSpawned = null)
        {
            // The task completes only after Update has run the queued action on the main thread;
            // the builder calls are not made from the calling thread.
            var completion = new TaskCompletionSource<UIBuilderFrame>();
            mainThreadActions.Enqueue(() =>
            {
                var frame = SpawnConfirmationDialog(title, text, SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance.defaultOKText.GetLocalizedString());
                // onSpawned runs before SetResult, so it sees the frame before anything awaiting
                // the task continues.
                onSpawned?.Invoke(frame);
                completion.SetResult(frame);
            });
            return completion.Task;
        }

        /// <summary>
        /// A confirmation whose check box writes the "don't show again" setting.
        /// </summary>
        public static UIBuilderFrame SpawnSaveShowAgainConfirmationDialog(string title, string header, string text, LocalizedString toggleText, RaceHubSettingsBool setting, string okButtonText, Action okAction, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
        {
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnHeader(header);
            DialogBoxBuilder.SpawnText(text);
            // Each change of the check box writes its state straight to the given setting.
            DialogBoxBuilder.SpawnCheckBox(state => SettingsManager.SetBoolSetting(setting, state), toggleText, toggleText);
            DialogBoxBuilder.AddButtons(new List<ButtonInfo> { new ButtonInfo(okButtonText, buttonType.active, okAction) });
            return Queue(frame, priority);
        }

        /// <summary>
        /// A confirmation with a list between the text and the footer; a list height above 0 puts
        /// the list in a scroll view of that height.
        /// </summary>
        public static UIBuilderFrame SpawnNumberedListConfirmationDialog(string title, List<string> list, string text, string footerText, bool numbered = true, string cancelButtonText = "Ok", Action closeAction = null, int listHeight = 0, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
        {
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnText(text);
            // With a list height above 0, the list goes into a scroll frame, the first element of
            // the pair returned. Otherwise listFrame stays null.
            UIBuilderFrame listFrame = listHeight > 0 ? DialogBoxBuilder.SpawnScrollFrame(listHeight).Item1 : null;
            DialogBoxBuilder.SpawnText(list, 5, numbered, listFrame);
            // A null or empty footer adds no text element.
            if (!string.IsNullOrEmpty(footerText))
            {
                DialogBoxBuilder.SpawnText(footerText);
            }
            DialogBoxBuilder.AddButtons(new List<ButtonInfo> { new ButtonInfo(cancelButtonText, buttonType.active, closeAction) });
            return Queue(frame, priority);
        }

        /// <summary>
        /// A yes/no question. The dialogs built here close only through their buttons, so
        /// forceAcceptOrCancel asks for nothing more.
        /// </summary>
        public static UIBuilderFrame SpawnUserAskDialog(string title, string text, Action yesAction, LocalizedString yesButtonText, LocalizedString noButtonText, Action noAction = null, List<string> infoList = null, bool numbered = false, bool forceAcceptOrCancel = false)
        {
            // The localized button texts are resolved at build time, and the dialog uses the
            // default priority.
            return SpawnUserAsk(title, text, yesButtonText.GetLocalizedString(), noButtonText.GetLocalizedString(), yesAction, noAction, infoList, numbered, DialogBoxQueuePriority.Default);
        }

        public static UIBuilderFrame SpawnUserAskDialog(LocalizedString title, LocalizedString text, LocalizedString yesButtonText, LocalizedString noButtonText, Action yesAction, Action noAction = null, List<string> infoList = null, bool numbered = false, DialogBoxQueuePriority priority = DialogBoxQueuePriority.Default)
        {
            return SpawnUserAsk(title.GetLocalizedString(), text.GetLocalizedString(), yesButtonText.GetLocalizedString(), noButtonText.GetLocalizedString(), yesAction, noAction, infoList, numbered, priority);
        }

        private static UIBuilderFrame SpawnUserAsk(string title, string text, string yesText, string noText, Action yesAction, Action noAction, List<string> infoList, bool numbered, DialogBoxQueuePriority priority)
        {
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnText(text);
            DialogBoxBuilder.SpawnText(infoList, 5, numbered);
            // The no button is added first with the text style, and the yes button second with the
            // active style.
            DialogBoxBuilder.AddButtons(new List<ButtonInfo>
            {
                new ButtonInfo(noText, buttonType.text, noAction),
                new ButtonInfo(yesText, buttonType.active, yesAction)
            });
            return Queue(frame, priority);
        }

        /// <summary>
        /// A warning with a sub title, a content title and text, and a check box whose state is
        /// passed to checkBoxAction.
        /// </summary>
        public static UIBuilderFrame SpawnWarningUserAskDialog(Action yesAction, Action noAction, Action<bool> checkBoxAction, LocalizedString title, LocalizedString subTitle, LocalizedString contentTitle, LocalizedString content, LocalizedString checkBoxText)
        {
            // The button texts come from the shared default yes and no strings.
            var vars = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance;
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnTitle(title.GetLocalizedString());
            DialogBoxBuilder.SpawnHeader(subTitle.GetLocalizedString());
            // The content title is added as a second header below the sub title.
            DialogBoxBuilder.SpawnHeader(contentTitle.GetLocalizedString());
            DialogBoxBuilder.SpawnText(content.GetLocalizedString());
            // The check box state goes only to checkBoxAction; nothing is saved here.
            DialogBoxBuilder.SpawnCheckBox(checkBoxAction, checkBoxText, checkBoxText);
            DialogBoxBuilder.AddButtons(new List<ButtonInfo>
            {
                new ButtonInfo(vars.defaultNoText.GetLocalizedString(), buttonType.text, noAction),
                new ButtonInfo(vars.defaultYesText.GetLocalizedString(), buttonType.active, yesAction)
            });
            return Queue(frame, DialogBoxQueuePriority.Default);
        }

        /// <summary>
        /// Asks for a text; OK hands the entered text to okAction. A character limit of 0 means
        /// no limit.
        /// </summary>
        public static UIBuilderFrame SpawnTextEnterDialog(string text, Action<string> okAction, string defaultInput = "", Action cancelAction = null, int characterLimit = 0)
        {
            var vars = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance;
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            DialogBoxBuilder.SpawnText(text);
            var input = DialogBoxBuilder.SpawnInputField(defaultInput);
            // Passes the given limit straight to the input field.
            input.characterLimit = characterLimit;
            DialogBoxBuilder.AddButtons(new List<ButtonInfo>
            {
                new ButtonInfo(vars.defaultCancelText.GetLocalizedString(), buttonType.text, cancelAction),
                new ButtonInfo(vars.defaultOKText.GetLocalizedString(), buttonType.active, () => okAction?.Invoke(input.text))
            });
            return Queue(frame, DialogBoxQueuePriority.Default);
        }

        /// <summary>
        /// A voucher offer: its icon, texts and a "don't show again" check box; OK opens the
        /// voucher link.
        /// </summary>
        public static UIBuilderFrame SpawnVoucherDialog(Sprite icon, string title, string header, string text, string link, LocalizedString toggleText, RaceHubSettingsBool setting, string cancelButtonText, string okButtonText, Action okAction, Action cancelAction, DialogBoxQueuePriority priority = DialogBoxQueuePriority.VoucherDialog)
        {
            var frame = DialogBoxBuilder.SpawnDefaultFrame(DialogWidth);
            // Without an icon the dialog starts with its title.
            if (icon != null)
            {
                DialogBoxBuilder.SpawnImage(icon);
            }
            DialogBoxBuilder.SpawnTitle(title);
            DialogBoxBuilder.SpawnHeader(header);
            DialogBoxBuilder.SpawnText(text);
            DialogBoxBuilder.SpawnCheckBox(state => SettingsManager.SetBoolSetting(setting, state), toggleText, toggleText);
            DialogBoxBuilder.AddButtons(new List<ButtonInfo>
            {
                new ButtonInfo(cancelButtonText, buttonType.text, cancelAction),
                new ButtonInfo(okButtonText, buttonType.active, () =>
                {
                    // The link is opened before okAction runs.
                    Application.OpenURL(link);
                    okAction?.Invoke();
                })
            });
            return Queue(frame, priority);
        }

        public static void AddToNotificationQueue(string text, float seconds = DefaultNotificationSeconds, Sprite icon = null, ColorStyleNames color = ColorStyleNames.INFONORMAL)
        {
            // Only enqueues, so it can be called from any thread; the notification appears in a
            // later Update.
            notificationQueue.Enqueue((text, seconds, icon, color));
        }

        /// <summary>
        /// With logError the text also goes to the log.
        /// </summary>
        public static void AddToNotificationQueueError(string text, float seconds = DefaultNotificationSeconds, bool logError = true)
        {
            if (logError)
            {
                // The error is logged at once, even though the notification may appear much later.
                ErrorInformer.AddErrorMessage(text);
            }
            // Error notifications use the severe error style, which selects the error sprite in
            // SpawnNotification.
            notificationQueue.Enqueue((text, seconds, null, ColorStyleNames.INFOERRORSEVERE));
        }

        public static void AddToNotificationQueueSuccess(string text)
        {
            notificationQueue.Enqueue((text, DefaultNotificationSeconds, null, ColorStyleNames.INFOCONFIRMATION));
        }

        public static void AddToNotificationQueueAlert(string text)
        {
            notificationQueue.Enqueue((text, DefaultNotificationSeconds, null, ColorStyleNames.INFOERRORMINOR));
        }

        private static UIBuilderFrame Queue(UIBuilderFrame frame, DialogBoxQueuePriority priority)
        {
            // The priority decides where the frame goes in the manager's queue.
            DialogBoxManager.Instance.AddDialogBoxToQueue(frame, priority);
            return frame;
        }

        private UIBuilderFrame SpawnNotification(string text, float seconds, Sprite icon, ColorStyleNames color)
        {
            var vars = SingletonMonoBehaviour<UIBuilderSerializedVars>.Instance;
            if (icon == null)
            {
                // A missing icon is picked from the colour style: severe error, minor error (the
                // alert style), confirmation, or otherwise info.
                icon = color == ColorStyleNames.INFOERRORSEVERE ? vars.defaultErrorSprite
                    : color == ColorStyleNames.INFOERRORMINOR ? vars.defaultAlertSprite
                    : color == ColorStyleNames.INFOCONFIRMATION ? vars.defaultConfirmSprite
                    : vars.defaultInfoSprite;
            }

            // Each notification is a new master frame at notificationSpawnLocation,
            // NotificationWidth wide.
            notificationBuilder.SpawnMasterFrame(notificationSpawnLocation, 0, 0, NotificationWidth);
            notificationBuilder.AddBorderFrame(color);
            var content = notificationBuilder.AddContentFrameHorizontal();
            // The default sprite may itself be null, so the icon is checked again before it is
            // added.
            if (icon != null)
            {
                notificationBuilder.AddImage(content, icon, 32);
            }
            notificationBuilder.AddText(content, text, TextBaseType.S);
            var frame = notificationBuilder.GetCurrentMasterFrame();
            // The frame is given the requested lifetime before being handed to Update as the
            // current notification.
            frame.SetLifetimeSeconds(seconds);
            return frame;
        }
    }
}
