/*
 * Binds seven scene buttons to handlers in Start, and each handler opens one kind of dialog or
 * notification through the static DialogBoxHandler. The handlers feed it the serialized localized
 * strings, the numbered list and literal test text. Some calls resolve LocalizedString values to
 * plain strings first, while others hand over the LocalizedString objects, matching what each
 * handler signature takes. The class keeps no state of its own; results surface only through
 * ErrorInformer messages in the callbacks.
 */
using System.Collections.Generic;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using MenuHandling.DialogBoxes;

public class DialogTest : MonoBehaviour
{
    [SerializeField] private LocalizedString testTitle;
    [SerializeField] private LocalizedString testText;
    [SerializeField] private LocalizedString testTextLong;
    [SerializeField] private LocalizedString testOK;
    [SerializeField] private LocalizedString testCancel;
    [SerializeField] private LocalizedString testCheckbox;
    [SerializeField] private List<string> testNumberedList;
    [SerializeField] private Button buttonTestConfirmation;
    [SerializeField] private Button buttonTestNotification;
    [SerializeField] private Button buttonTestUserAsk;
    [SerializeField] private Button buttonTestWarningUserAsk;
    [SerializeField] private Button buttonTestUserEnterText;
    [SerializeField] private Button buttonTestNumberedList;
    [SerializeField] private Button buttonTestSaveShowAgainConfirmation;
    [SerializeField] private List<ButtonInfo> buttonInfoTest;

    /// <summary>
    /// Listeners are added once here. Every referenced Button must be assigned in the inspector, or
    /// the AddListener call on it throws and the buttons after it stay unbound.
    /// </summary>
    void Start() {
        buttonTestConfirmation.onClick.AddListener(TestConfirmation);
        buttonTestNotification.onClick.AddListener(TestNotification);
        buttonTestUserAsk.onClick.AddListener(TestUserAsk);
        buttonTestWarningUserAsk.onClick.AddListener(TestWarningUserAsk);
        buttonTestUserEnterText.onClick.AddListener(TestUserEnterText);
        buttonTestNumberedList.onClick.AddListener(TestNumberedList);
        buttonTestSaveShowAgainConfirmation.onClick.AddListener(TestSaveShowAgainConfirmation);
    }

    private void TestSaveShowAgainConfirmation() {
        // Passes literal title, header and text strings together with the localized checkbox label
        // and the TestDontShowDialogBool settings key, a null argument and default queue priority.
        DialogBoxHandler.SpawnSaveShowAgainConfirmationDialog("title", "header", "text", testCheckbox,RaceHubSettingsBool.TestDontShowDialogBool, "Ok", null, DialogBoxQueuePriority.Default);
    }

    private void TestNumberedList() {
        DialogBoxHandler.SpawnNumberedListConfirmationDialog(testTitle.GetLocalizedString(),testNumberedList,testText.GetLocalizedString(), testText.GetLocalizedString(),true, "Ok", null, 192, DialogBoxQueuePriority.Default);
    }

    private void TestConfirmation()
    {
        DialogBoxHandler.SpawnConfirmationDialog(testTitle.GetLocalizedString(),testText.GetLocalizedString(),"Ok");
    }

    private void TestNotification()
    {
        // Queues the same resolved title four times, once through each queue method, so one click
        // adds four entries.
        DialogBoxHandler.AddToNotificationQueue(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueError(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueAlert(testTitle.GetLocalizedString());
        DialogBoxHandler.AddToNotificationQueueSuccess(testTitle.GetLocalizedString());
    }

    private void TestUserAsk()
    {
        // Hands over the LocalizedString objects unresolved. Only the first callback logs, the
        // second is null, and the numbered list is passed along with false.
        DialogBoxHandler.SpawnUserAskDialog(testTitle,testText,testOK,testCancel,() =>
        {
            ErrorInformer.AddMessage("Yes button pressed");
        },null,testNumberedList,false);
    }

    private void TestWarningUserAsk()
    {
        DialogBoxHandler.SpawnWarningUserAskDialog(
            () =>
            {
                //Yes
            },
            () =>
            {
                //No
            },
            (b) =>
            {
                //Checkbox
            },
            testOK,
            testTitle,
            testText,
            testTextLong,
            testCheckbox
        );
    }

    private void TestUserEnterText()
    {
        // The callback receives the entered string and appends it to the logged message.
        DialogBoxHandler.SpawnTextEnterDialog(testText.GetLocalizedString(), (str) =>
        {
            ErrorInformer.AddMessage("Yes Button pressed. Result: " + str);
        },"Test");
    }
}
