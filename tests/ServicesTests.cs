/*
 * Checks the input lock overlay through the manager's static calls inside a started program:
 * enabling it, setting its message, showing the loading bar and setting its fill, then disabling
 * it. The first test makes the calls on the test's own thread and sees each change at once. The
 * second makes them on a worker thread, and the test expects nothing to show until the next
 * Engine.Step, after which the calls have taken effect in that frame.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UtilsGeneric;
using Xunit;

namespace Tests
{
    public class ServicesTests
    {
        [Fact]
        public void InputLockShowsAndHidesWithItsMessageAndProgress()
        {
            using (new ProgramRun())
            {
                // The text component is taken before the lock is enabled, so the later assertion
                // checks that this same component's text was replaced.
                var message = Object.FindObjectOfType<RandomStringInText>(true).text;
                var bar = Object.FindObjectOfType<LoadingBarHandler>(true);
                Assert.False(InputLockerManager.IsInputLockerActive());

                InputLockerManager.EnableInputLocker();
                InputLockerManager.SetMessageTextString("Updating the wheelbase");
                InputLockerManager.SetLoadingBarEnable(true);
                InputLockerManager.SetLoadingBarValueNormalized(0.5f);
                Assert.True(InputLockerManager.IsInputLockerActive());
                Assert.Equal("Updating the wheelbase", message.text);
                // The bar's fill is read as the x scale of its child Image: 0.5 means half full.
                Assert.Equal(0.5f, bar.GetComponentInChildren<Image>(true).rectTransform.localScale.x);

                InputLockerManager.DisableInputLocker();
                Assert.False(InputLockerManager.IsInputLockerActive());
                // Disabling the lock hides the bar as well, even though the bar was enabled on its
                // own above.
                Assert.False(bar.gameObject.activeSelf);
            }
        }

        [Fact]
        public void InputLockCallsFromAnotherThreadApplyInTheNextFrame()
        {
            using (new ProgramRun())
            {
                var bar = Object.FindObjectOfType<LoadingBarHandler>(true);
                Task.Run(() =>
                {
                    InputLockerManager.EnableInputLocker();
                    InputLockerManager.SetMessageTextString(null);
                    InputLockerManager.SetLoadingBarEnable(true);
                    InputLockerManager.SetLoadingBarValueNormalized(0.25f);
                }).Wait();
                // The worker has finished, but no frame has run yet, so the lock must still be
                // off.
                Assert.False(InputLockerManager.IsInputLockerActive());

                Engine.Step();
                Assert.True(InputLockerManager.IsInputLockerActive());
                // The null message sent from the worker is expected to show as an empty string.
                Assert.Equal(string.Empty, Object.FindObjectOfType<RandomStringInText>(true).text.text);
                Assert.Equal(0.25f, bar.GetComponentInChildren<Image>(true).rectTransform.localScale.x);

                // The disable call also goes through a worker, so it too shows only after a step.
                Task.Run(InputLockerManager.DisableInputLocker).Wait();
                Engine.Step();
                Assert.False(InputLockerManager.IsInputLockerActive());
                Assert.False(bar.gameObject.activeSelf);
            }
        }
    }
}
