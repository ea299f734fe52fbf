// Test support: steps and checks that several test classes share.
using System;
using System.IO;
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

        /// <summary>
        /// Runs the action and gives what it wrote to the console's error stream, where the
        /// engine's log goes, or with standardOutput to its output stream, where the server logs.
        /// </summary>
        public static string Logged(Action action, bool standardOutput = false)
        {
            TextWriter console = standardOutput ? Console.Out : Console.Error;
            Action<TextWriter> redirect = standardOutput ? Console.SetOut : Console.SetError;
            StringWriter log = new StringWriter();
            redirect(log);
            try
            {
                action();
            }
            finally
            {
                redirect(console);
            }
            return log.ToString();
        }

        /// <summary>
        /// Asserts that the two points lie within a millimetre of each other.
        /// </summary>
        public static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
        }
    }
}
