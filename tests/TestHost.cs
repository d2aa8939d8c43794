using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// the tests share the simulated scanner and drive windows: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELVENIX.Tests
{
    /// <summary>
    /// What a host and its operator do around GBMSGUI: pick the platen folder, write platen
    /// images, and click the acquisition window while Acquire waits
    /// </summary>
    internal static class TestHost
    {
        public static readonly string PlatenDir =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/platen"));

        public static void UseScanner(string Dir)
        {
            Environment.SetEnvironmentVariable("GBMS_SIMULATOR_DIR", Dir);
        }

        /// <summary>
        /// A new platen folder holding one PGM image for each given scanned object
        /// </summary>
        public static string WritePlaten(int SizeX, int SizeY, Func<int, int, int> Pixel, params uint[] IDs)
        {
            string Dir = Path.Combine(Path.GetTempPath(), "gbmsgui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            byte[] Header = System.Text.Encoding.ASCII.GetBytes(string.Format("P5\n{0} {1}\n255\n", SizeX, SizeY));
            byte[] Image = Enumerable.Range(0, SizeX * SizeY).Select(i => (byte)Pixel(i % SizeX, i / SizeX)).ToArray();
            foreach (uint ID in IDs)
                File.WriteAllBytes(Path.Combine(Dir, ID + ".pgm"), Header.Concat(Image).ToArray());
            return Dir;
        }

        public static byte[] PlatenPixels(string File, int Count)
        {
            byte[] Data = System.IO.File.ReadAllBytes(File);
            return Data.Skip(Data.Length - Count).ToArray();
        }

        /// <summary>
        /// Act on the named controls of the open windows in turn, each as soon as it is shown and
        /// enabled. Texts holds what the window showed at each step.
        /// </summary>
        public class Operator
        {
            public List<string> Texts = new List<string>();
            private Timer StepTimer = new Timer();
            private bool Pending;
            private Queue<KeyValuePair<string, Action<Control>>> Steps = new Queue<KeyValuePair<string, Action<Control>>>();

            public Operator()
            {
                StepTimer.Interval = 20;
                StepTimer.Tick += delegate { DoStep(); };
                StepTimer.Start();
            }

            public Operator Then(string Name, Action<Control> Act)
            {
                Steps.Enqueue(new KeyValuePair<string, Action<Control>>(Name, Act));
                return this;
            }

            public Operator Click(string Name)
            {
                return Then(Name, Ctrl => ((Button)Ctrl).PerformClick());
            }

            private void DoStep()
            {
                if (Pending)
                    return;
                if (Steps.Count == 0)
                {
                    StepTimer.Stop();
                    return;
                }
                string Name = Steps.Peek().Key;
                foreach (Form Frm in Application.OpenForms.Cast<Form>().ToList())
                {
                    Control Ctrl = Frm.Controls.Find(Name, true).FirstOrDefault();
                    if (Ctrl == null || !Ctrl.Visible || !Ctrl.Enabled)
                        continue;
                    Texts.AddRange(ShownTexts(Frm));
                    // acted on from the message queue: a dialog it opens must not block this timer
                    Action<Control> Act = Steps.Dequeue().Value;
                    Pending = true;
                    Ctrl.BeginInvoke((MethodInvoker)delegate { Pending = false; Act(Ctrl); });
                    return;
                }
            }

            private static IEnumerable<string> ShownTexts(Control Parent)
            {
                return Parent.Controls.Cast<Control>().SelectMany(Ctrl => new[] { Ctrl.Text }.Concat(ShownTexts(Ctrl)));
            }
        }
    }
}
