using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Project
{
    /// <summary>
    /// Предоставляет функции работы с пользовательскими файлами.
    /// </summary>
    class UsersFiles
    {
        private Stream myStream = null; 
        private OpenFileDialog myOpenFileDialog; 
        private string filePath;
        public string FilePath { get { return filePath; } }

        /// <summary>
        /// Предоставляет функцию удаления временной папки программы.
        /// (вызывается при закрытии программы).
        /// </summary>
        public void DeleteFiles()
        {
            // The relative path is resolved against the current working directory, and the whole
            // folder is deleted recursively.
            if (Directory.Exists("Graphs"))
                Directory.Delete("Graphs", true);
        }

        /// <summary>
        /// Предоставляет диалоговое окно открытия файла.
        /// Открывает TSML-файл для чтения.
        /// </summary>
        /// <returns>Возвращает флаг, показывающий, был ли выбран файл.</returns>
        public bool OpenFile()
        {
            myOpenFileDialog = new OpenFileDialog();

            myOpenFileDialog.RestoreDirectory = true;
            myOpenFileDialog.Filter = "tsml-файл (*.tsml)|*.tsml";
            if (myOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                filePath = Path.GetFullPath(myOpenFileDialog.FileName);
                try
                {
                    // The stream only shows that the file can be opened and is closed at once. The
                    // result is true whenever a file was chosen, even if opening the stream failed
                    // here.
                    myStream = myOpenFileDialog.OpenFile();
                    myStream.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error! File is not found! " + ex.Message);
                }
                return true;
            }
            else
            {
                MessageBox.Show("Error! File is not opened! ");
                return false;
            }

        }

        /// <summary>
        /// Выводит диалоговое окно выбора пути для сохранения файла.
        /// </summary>
        /// <param name="format">Формат це сохраняемого файла. (Расширение).</param>
        /// <returns>Возвращает путь.</returns>
        public string ChooseSavingPath(string format)
        {
            string path = "";            
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // A format other than these three leaves the dialog without a filter.
            switch (format)
            {
                case "tsml":
                    saveFileDialog1.Filter = "tsml-file (*.tsml)|*.tsml"; break;
                case "png":
                    saveFileDialog1.Filter = "png-file (*.png)|*.png"; break;
                case "txt":
                    saveFileDialog1.Filter = "txt-file (*.txt)|*.txt"; break;
            }
            saveFileDialog1.RestoreDirectory = true;
            
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // OpenFile creates or truncates the chosen file, which is closed at once. The
                    // path is returned only after this succeeds.
                    if ((myStream = saveFileDialog1.OpenFile()) != null)
                    {
                        myStream.Close();
                        path = Path.GetFullPath(saveFileDialog1.FileName);
                    }
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message); 
                }
            }
            // An empty string means the dialog was cancelled or the file could not be opened.
            // Callers test for it.
            return path;
        }

        /// <summary>
        /// Сохраняет Bitmap в PNG-файл по заданному пути.
        /// </summary>
        /// <param name="path">Путь сохранения файла.</param>
        /// <param name="bmp">Сохраняемый Bittap.</param>
        public void SaveImage(string path, Bitmap bmp)
        { 
            bmp.Save(path, ImageFormat.Png);
        }

        /// <summary>
        /// Сохраняет минимизированное регулярное выражение, сгененированное по графу.
        /// </summary>
        /// <param name="afterAlgo">Блок вывода (после алгоритма).</param>
        /// <param name="beforeAlgo">Блок вывода (до алгоритма).</param>
        /// <param name="basicDefinitions">Блок вывода (древовидный базовый шаблон).</param>
        /// <param name="processDefinitions">Блок вывода (древовидный шаблон дерева вариаций).</param>
        /// <param name="analytics">Блок вывода (аналитическая информация).</param>
        public void SaveMinedExpression(List<string> afterAlgo, List<string> beforeAlgo, 
            List<string> basicDefinitions, List<string> processDefinitions, 
            List<string> analytics)
        {
            string path = ChooseSavingPath("txt");
            // The empty path from ChooseSavingPath means nothing is written.
            if (path == "")
                MessageBox.Show("Error! File was not saved...");
            else
            {
                using (StreamWriter writer = new StreamWriter(path))
                {
                    // The blocks are written one after another in this order, each entry on its
                    // own line, with no separators between blocks.
                    foreach (var item in afterAlgo)
                        writer.WriteLine(item);
                    foreach (var item in beforeAlgo)
                        writer.WriteLine(item);
                    foreach (var item in basicDefinitions)
                        writer.WriteLine(item);
                    foreach (var item in processDefinitions)
                        writer.WriteLine(item);
                    foreach (var item in analytics)
                        writer.WriteLine(item);
                }
            }            
        }
    }
}
