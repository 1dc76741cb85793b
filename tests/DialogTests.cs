/*
 * Checks that confirmation dialogs spawned together are shown one at a time, the second waiting
 * until the first's only button runs its callback and closes it.
 */
using System.Linq;
using MenuHandling.DialogBoxes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class DialogTests
    {
        /// <summary>
        /// The title is taken as the first TextMeshPro text among the dialog's children, inactive
        /// ones included.
        /// </summary>
        private static string Title(UIBuilderFrame frame) => frame.GetComponentsInChildren<TextMeshProUGUI>(true).First().text;

        [Fact]
        public void ConfirmationDialogsShowOneAtATimeAndCloseWithTheirButton()
        {
            using (new ProgramRun())
            {
                bool okPressed = false;
                var first = DialogBoxHandler.SpawnConfirmationDialog("First", "one", "OK", () => okPressed = true);
                var second = DialogBoxHandler.SpawnConfirmationDialog("Second", "two", "OK");
                Assert.Equal("First", Title(first));
                // A spawned dialog stays inactive until the engine has stepped frames.
                Assert.False(first.gameObject.activeSelf);

                Engine.Step(2);
                Assert.True(first.gameObject.activeSelf);
                Assert.False(second.gameObject.activeSelf);

                var button = first.GetComponentsInChildren<Button>().Single();
                Assert.Equal("OK", button.GetComponent<ButtonSerializedValues>().buttonText.text);
                button.onClick.Invoke();
                Engine.Step(2);

                Assert.True(okPressed);
                // Unity's overloaded equality makes a destroyed object compare equal to null,
                // which Assert.Null would not see.
                Assert.True(first == null);
                Assert.True(second.gameObject.activeSelf);
            }
        }
    }
}
