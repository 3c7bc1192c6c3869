using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LibGraph;
using Project;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests that open windows: they need a display (xvfb-run).
    /// </summary>
    public class FormsTests : IDisposable
    {
        /// <summary>
        /// The labels x+complete and x+ both show as "x " in the expected outputs below.
        /// </summary>
        private const string Tsml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<graph>
  <state id=""s1"" start=""true""><name>q0</name></state>
  <state id=""s2"" accept=""true""><name>q1</name></state>
  <state id=""s3"" accept=""true""><name>q2</name></state>
  <transition id=""t1"" source=""s1"" target=""s2""><name>a</name></transition>
  <transition id=""t2"" source=""s2"" target=""s3""><name>x+complete</name></transition>
  <transition id=""t3"" source=""s1"" target=""s3""><name>b</name></transition>
  <transition id=""t4"" source=""s3"" target=""s3""><name>x+</name></transition>
</graph>";

        private readonly List<string> messages = new List<string>();
        private string savePath;

        public FormsTests()
        {
            // Idle is raised from the message loop a modal dialog runs, so Answer gets to act
            // inside ShowDialog or MessageBox.Show. The event is static, so Dispose must remove
            // the handler or it keeps answering in later tests; this is also why parallel runs are
            // off.
            Application.Idle += Answer;
        }

        public void Dispose()
        {
            Application.Idle -= Answer;
        }

        /// <summary>
        /// Plays the user while a dialog is open: an open or save dialog gets savePath typed into
        /// its file name and is accepted; any other dialog, a message box, is closed and its
        /// caption kept, so that no test waits on it.
        /// </summary>
        private void Answer(object sender, EventArgs e)
        {
            // Copied first, since closing a dialog changes OpenForms during the loop.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Visible && form.Modal).ToList())
            {
                ComboBox fileName = dialog.Controls.OfType<ComboBox>()
                    .FirstOrDefault(box => box.GetType() == typeof(ComboBox) && box.DropDownStyle == ComboBoxStyle.DropDown);
                if (fileName != null && savePath != null)
                {
                    fileName.Text = savePath;
                    // Cleared so one path answers one dialog; any later dialog is closed and
                    // recorded.
                    savePath = null;
                    ((Button)dialog.AcceptButton).PerformClick();
                }
                else
                {
                    messages.Add(dialog.Text);
                    dialog.Close();
                }
            }
        }

        /// <summary>
        /// Opens the file as ChoiceFSMForm does, hands the automaton's window to use and closes the
        /// windows again. Returns the DOT made for the source automaton as "name shape" for each
        /// state and "source -label-> target" for each edge.
        /// </summary>
        private List<string> OpenAndReadDot(string path, Action<FormUsersFSM> use = null)
        {
            using (ChoiceFSMForm choice = new ChoiceFSMForm())
            {
                new TSMLtransformer(path, choice, true);
                // Any recorded caption means a message box appeared.
                Assert.Empty(messages);
                FormUsersFSM form = Application.OpenForms.OfType<FormUsersFSM>().Single();
                // graphviz1 is the source automaton's picture, graphviz2 the minimized one.
                Assert.True(File.Exists(Path.Combine("Graphs", "graphviz1.png")));
                if (use != null)
                    use(form);
                Assert.Empty(messages);
                form.Close();
                Assert.True(choice.Visible);
            }
            string dot = File.ReadAllText(Path.Combine("Graphs", "graphviz1.dot"));
            Dictionary<string, string> names = new Dictionary<string, string>();
            List<string> lines = new List<string>();
            // Relies on the DOT the stub writes: label first, then shape.
            foreach (Match state in Regex.Matches(dot, @"(\d+) \[label=""([^""]*)"", shape=(\w+)"))
            {
                names.Add(state.Groups[1].Value, state.Groups[2].Value);
                lines.Add(state.Groups[2].Value + " " + state.Groups[3].Value);
            }
            foreach (Match edge in Regex.Matches(dot, @"(\d+) -> (\d+) \[label=""([^""]*)"""))
                lines.Add(names[edge.Groups[1].Value] + " -" + edge.Groups[3].Value + "-> " + names[edge.Groups[2].Value]);
            // Ordinal order makes the result independent of DOT order; the empty start name sorts
            // first.
            lines.Sort(StringComparer.Ordinal);
            return lines;
        }

        /// <summary>
        /// Clicks the button of the window and answers its save dialog with the path.
        /// </summary>
        private void SaveAs(FormUsersFSM form, string button, int index, string path)
        {
            savePath = path;
            // Several buttons can share a text; index picks which one.
            form.Controls.OfType<Button>().Where(each => each.Text == button).ElementAt(index).PerformClick();
        }

        private static string TempFile(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void OpenTsmlDrawsAutomaton()
        {
            Assert.Equal(new[]
            {
                " --> q0", " circle", "q0 -a-> q1", "q0 -b-> q2", "q0 circle",
                "q1 -x -> q2", "q1 doublecircle", "q2 -x -> q2", "q2 doublecircle"
            }, OpenAndReadDot(TempFile(Tsml)));
        }

        [Fact]
        public void SaveExpressionWritesTheFiveBlocks()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

            OpenAndReadDot(TempFile(Tsml), form => SaveAs(form, "Save expression", 0, path));

            Assert.Equal(new[]
            {
                "a.(x )*+", "b.(x )*",
                "a+", "(b+a.x ).(x )*",
                "Source automaton: 3 states, 4 transitions",
                "Minimized automaton: 2 states, 3 transitions",
                "Length of the source expression: 16",
                "Length of the minimized expression: 15"
            }, File.ReadAllLines(path));
        }

        [Fact]
        public void SavePngWritesTheMinimizedPicture()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");

            // The second "Save PNG" button saves the minimized picture, so it is compared with
            // graphviz2.
            OpenAndReadDot(TempFile(Tsml), form => SaveAs(form, "Save PNG", 1, path));

            using (Image saved = Image.FromFile(path))
            using (Image drawn = Image.FromFile(Path.Combine("Graphs", "graphviz2.png")))
            {
                Assert.Equal(ImageFormat.Png, saved.RawFormat);
                Assert.Equal(drawn.Size, saved.Size);
            }
        }

        [Fact]
        public void AutomatonWithoutFinalStatesIsNotShown()
        {
            using (ChoiceFSMForm choice = new ChoiceFSMForm())
            {
                // Without accept attributes there are no final states: one "Error!" box and no
                // automaton window.
                new TSMLtransformer(TempFile(Tsml.Replace(" accept=\"true\"", "")), choice, true);

                Assert.Empty(Application.OpenForms.OfType<FormUsersFSM>());
                Assert.True(choice.Visible);
            }
            Assert.Equal(new[] { "Error!" }, messages);
        }

        [Fact]
        public void SavedTsmlOpensAgainWithAcceptingStart()
        {
            GraphBuilder graph = AlgorithmTests.Graph(new[] { "q0", "q1" }, "q0 a q1", "q1 b q0");
            string path = TempFile(Tsml);
            // Opened from the first window, as a user does, and then saved over.
            using (ChoiceFSMForm choice = new ChoiceFSMForm())
            {
                // Shown first, because PerformClick does nothing on a button that cannot be
                // selected.
                choice.Show();
                // Answers the open dialog that OpenFile shows.
                savePath = path;
                choice.Controls.OfType<Button>().Single().PerformClick();
                Application.OpenForms.OfType<FormUsersFSM>().Single().Close();
            }
            // Overwrites the opened file; q0 is both start and final, so it reopens as a double
            // circle.
            FormUsersFSM.WriteTSML(path, graph, "q0");

            Assert.Equal(new[] { " --> q0", " circle", "q0 -a-> q1", "q0 doublecircle", "q1 -b-> q0", "q1 doublecircle" },
                OpenAndReadDot(path));
        }

        [Fact]
        public void StartOpensChoiceFormAndClosingDeletesFiles()
        {
            // Created first so the last assertion shows that closing deleted it.
            Directory.CreateDirectory("Graphs");
            bool opened = false;
            EventHandler close = (sender, e) =>
            {
                foreach (ChoiceFSMForm form in Application.OpenForms.OfType<ChoiceFSMForm>().ToList())
                {
                    opened = true;
                    form.Close();
                }
            };
            Application.Idle += close;
            try
            {
                // Main takes no arguments here; Application.Run returns only after the Idle
                // handler closes the form.
                typeof(ChoiceFSMForm).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                Application.Idle -= close;
            }

            Assert.True(opened);
            Assert.False(Directory.Exists("Graphs"));
        }
    }
}
