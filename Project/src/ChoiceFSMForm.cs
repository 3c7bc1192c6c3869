using System;
using System.Drawing;
using System.Windows.Forms;

namespace Project
{
    /// <summary>
    /// Первое окно программы: открывает TSML-файл, при закрытии удаляет временные файлы.
    /// </summary>
    class ChoiceFSMForm : Form
    {
        public ChoiceFSMForm()
        {
            Text = "Automaton from a TSML file";
            ClientSize = new Size(320, 80);
            Button openButton = new Button { Text = "Open TSML file", Dock = DockStyle.Fill };
            openButton.Click += OpenButton_Click;
            Controls.Add(openButton);
            // A new UsersFiles is made on every close, so the files go away whether or not any
            // file was ever opened; the start test expects Graphs deleted.
            FormClosed += (sender, e) => new UsersFiles().DeleteFiles();
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            UsersFiles files = new UsersFiles();
            bool opened = files.OpenFile();
            // Runs even when no file was chosen; the transformer gets opened as false.
            new TSMLtransformer(files.FilePath, this, opened);
        }
    }
}
