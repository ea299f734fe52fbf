// Test support: steps and checks that several test classes share.
using UnityEngine;

namespace Tests
{
    using Assert = Xunit.Assert;

    public static class Checks
    {
        /// <summary>
        /// Taps the widget through the UI camera, asserting that the tap reached it.
        /// </summary>
        public static void Click(Component button)
        {
            Assert.True(UICamera.Click(button.gameObject));
        }
    }
}
