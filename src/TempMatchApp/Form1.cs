/*
 * Main window: it keeps one ItemData per file of the chosen folder in a BindingList bound to the
 * grid, and the property grid edits the shared SettingData.Instance. Loading reads the settings
 * first, then applies the language, shows the template ROI and lists the folder. Image sizes are
 * read on the thread pool, and each finished item is passed back with BeginInvoke to refresh its
 * row. Match, Save and Cancel hand the work to ItemData and OpenCV, then refresh the rows.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TempMatchApp
{
    /// <summary>
    /// メイン画面。登録した画像の一覧、設定、テンプレートとプレビューを表示し、
    /// マッチング、切り抜き、保存を ItemData、SettingData、OpenCV に任せる。
    /// </summary>
    public partial class Form1 : Form
    {
        #region フィールド
        /// <summary>
        /// 使用中の設定。ItemData も同じ SettingData.Instance を読む。
        /// </summary>
        private SettingData stgs => SettingData.Instance;

        /// <summary>
        /// 登録した画像の一覧
        /// </summary>
        private BindingList<ItemData> items = new BindingList<ItemData>();
        #endregion

        public Form1()
        {
            InitializeComponent();
            // This is set after InitializeComponent, which creates the grid; through the
            // BindingList the grid follows Add, Clear and ResetItem with no further code.
            dataGridView1.DataSource = items;
        }

        #region 起動と終了
        /// <summary>
        /// 設定を読み込み、言語を適用し、テンプレートと登録フォルダを表示する。
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            // stgs reads SettingData.Instance on every access, so everything after this await sees
            // whichever instance Deserialize leaves in place.
            await SettingData.Deserialize();
            propertyGrid1.SelectedObject = stgs;
            SetLanguage();
            ShowRoi();
            if (Directory.Exists(stgs.DirPath))
            {
                ListFiles();
            }
        }

        /// <summary>
        /// 設定保存。プロセスが終わる前にファイルへ書き込むため、同期で保存する。
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // A failure is only reported; the close is not cancelled.
                SettingData.Serialize(SettingData.XmlFile, stgs);
            }
            catch (Exception ex)
            {
                ShowMessage("設定を保存できません。", ex);
            }
        }
        #endregion

        #region 画像の登録
        private void btnFolder_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog() { SelectedPath = stgs.DirPath })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                stgs.DirPath = dlg.SelectedPath;
                // DirPath changes in code, not through the grid, so the grid must be told to
                // redraw it.
                propertyGrid1.Refresh();
                ListFiles();
            }
        }

        /// <summary>
        /// DirPath のファイルをすべて登録し、サイズの取得を UI スレッドの外で行う。
        /// </summary>
        private void ListFiles()
        {
            // Size tasks from an earlier listing may still report items that are removed here;
            // RefreshItem then finds no index for them and ignores them.
            items.Clear();
            try
            {
                foreach (var file in Directory.GetFiles(stgs.DirPath).OrderBy(x => x))
                {
                    var item = new ItemData() { FilePath = file };
                    items.Add(item);
                    // Each iteration gets its own item variable, so every task reads its own file
                    // and reports through UpdateItem from a pool thread.
                    Task.Run(() => item.GetImageSize(UpdateItem));
                }
            }
            catch (Exception ex)
            {
                ShowMessage("フォルダを開けません。", ex);
            }
        }

        /// <summary>
        /// ItemData の更新通知。一覧の行を UI スレッドで更新する。
        /// </summary>
        private void UpdateItem(ItemData item)
        {
            // The callback can arrive after the window has closed or before its handle exists, and
            // BeginInvoke would throw in either case.
            if (IsDisposed || !IsHandleCreated)
                return;
            // BeginInvoke queues the refresh on the UI thread and returns at once, so the pool
            // thread never waits for the UI.
            BeginInvoke((Action)(() => RefreshItem(item)));
        }

        private void RefreshItem(ItemData item)
        {
            var index = items.IndexOf(item);
            // ResetItem raises ListChanged for that one row, so the grid rereads its values.
            if (index >= 0)
                items.ResetItem(index);
        }
        #endregion

        #region テンプレート
        private void btnTemplate_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog() { FileName = stgs.TmpPath })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                stgs.TmpPath = dlg.FileName;
                propertyGrid1.Refresh();
                ShowRoi();
            }
        }

        /// <summary>
        /// テンプレート画像の ROI を表示する。
        /// </summary>
        private void ShowRoi()
        {
            // With no template path, the current ROI image is left as it is.
            if (string.IsNullOrEmpty(stgs.TmpPath))
                return;
            // The previous bitmap is disposed only after the box holds its replacement, so a
            // disposed bitmap is never painted.
            var old = pictureBoxRoi.Image;
            try
            {
                pictureBoxRoi.Image = OpenCV.GetRoiBmp(stgs.TmpPath, stgs.ROI);
            }
            catch (Exception ex)
            {
                pictureBoxRoi.Image = null;
                ShowMessage("テンプレート画像を開けません。", ex);
            }
            old?.Dispose();
        }
        #endregion

        #region マッチングと切り抜き
        /// <summary>
        /// サイズが取得できた画像をすべてテンプレートと照合し、切り抜き範囲を決める。
        /// </summary>
        private async void btnMatch_Click(object sender, EventArgs e)
        {
            Bitmap template;
            try
            {
                // The template is cut again from the current settings on every run, so ROI edits
                // made since the last run take effect.
                template = OpenCV.GetRoiBmp(stgs.TmpPath, stgs.ROI);
            }
            catch (Exception ex)
            {
                ShowMessage("テンプレート画像を開けません。", ex);
                return;
            }
            // The await sits inside this using, so the bitmap stays alive until every matching
            // task has ended.
            using (template)
            {
                foreach (var item in items)
                {
                    item.ClearError(0x1100);
                }
                // This snapshot fixes the order that the failure loop below relies on.
                var list = items.Where(x => x.GetFlag(0x100)).ToList();
                // Dividing by 100.0 keeps the division in floating point: a Threshold of 80 gives
                // 0.8.
                ItemData.DoTask(list, template, stgs.Threshold / 100.0);
                // Tasks is copied, so later changes to it cannot shift the indexes; pairing
                // tasks[i] with list[i] below requires DoTask to create one task per item, in list
                // order.
                var tasks = ItemData.Tasks.ToList();
                try
                {
                    // WhenAll rethrows only one failure; swallowing it lets the loop below record
                    // every failed task.
                    await Task.WhenAll(tasks);
                }
                catch
                {
                    // 失敗したタスクは下で各項目に記録する。
                }
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (tasks[i].IsFaulted)
                    {
                        // A faulted task holds an AggregateException; its inner exception carries
                        // the message.
                        list[i].Error = tasks[i].Exception.InnerException.Message;
                        list[i].Flag |= 0x2000;
                    }
                }
            }
            // Calculate gets every item, whether it was matched in this run or not, after all
            // tasks have settled.
            ItemData.Calculate(items.ToList());
            foreach (var item in items)
            {
                RefreshItem(item);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            ItemData.Cancel();
        }
        #endregion

        #region プレビュー
        /// <summary>
        /// 選択した画像を出力サイズのキャンバスに切り抜き範囲を中央にして表示する。
        /// </summary>
        private async void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (!(dataGridView1.CurrentRow?.DataBoundItem is ItemData item))
                return;
            var bmp = await item.GetImageAsync(stgs.Width, stgs.Height, stgs.OffsetX, stgs.OffsetY);
            var old = pictureBoxPreview.Image;
            pictureBoxPreview.Image = bmp;
            old?.Dispose();
        }
        #endregion

        #region 出力
        private void btnOutput_Click(object sender, EventArgs e)
        {
            using (var dlg = new FolderBrowserDialog() { SelectedPath = stgs.TgtPath })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                stgs.TgtPath = dlg.SelectedPath;
                propertyGrid1.Refresh();
            }
        }

        /// <summary>
        /// 切り抜き範囲が決まった画像を出力フォルダへ保存し、EXIF を書き込む。
        /// </summary>
        private async void btnSave_Click(object sender, EventArgs e)
        {
            var dir = stgs.TgtPath;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                ShowMessage("出力フォルダが存在しません。");
                return;
            }
            // Only items with bit 0x400 set are saved, and the list is fixed before the work
            // leaves the UI thread.
            var list = items.Where(x => x.GetFlag(0x400)).ToList();
            // Saving runs on a pool thread so the window keeps responding; the await resumes on
            // the UI thread for the refresh below.
            await Task.Run(() =>
            {
                foreach (var item in list)
                {
                    try
                    {
                        // If SaveImage throws, WriteExif is skipped for that item, its message
                        // goes into Error, and the loop goes on with the next item.
                        item.SaveImage(dir, stgs);
                        item.WriteExif(dir);
                    }
                    catch (Exception ex)
                    {
                        item.Error = ex.Message;
                    }
                }
            });
            foreach (var item in list)
            {
                RefreshItem(item);
            }
        }
        #endregion

        #region 設定と言語
        /// <summary>
        /// 設定の変更後、言語と ROI の表示を更新する。
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            SetLanguage();
            ShowRoi();
        }

        /// <summary>
        /// コントロールの表示とヘルプを設定の言語にする。
        /// </summary>
        private void SetLanguage()
        {
            stgs.SetLanguage(stgs.Language);
            stgs.SetControl(this);
            btnHelp.ToolTipText = stgs.GetToolTip(stgs.Language);
        }

        /// <summary>
        /// 日本語のメッセージを設定の言語で表示する。
        /// </summary>
        private void ShowMessage(string msg, Exception ex = null)
        {
            // The Japanese text is the key passed to GetMessage; an exception's message, when
            // there is one, follows on a new line.
            var text = stgs.GetMessage(msg) + (ex == null ? string.Empty : $"\r\n{ex.Message}");
            MessageBox.Show(this, text, Program.Title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion

        #region ライセンス
        /// <summary>
        /// OpenCvSharp の Apache 2.0 と MIT のライセンスを表示する。
        /// </summary>
        private void btnLicense_Click(object sender, EventArgs e)
        {
            var text = stgs.GetLicense(1, stgs.Language) + "\r\n\r\n" + stgs.GetLicense(0, stgs.Language);
            using (var form = new Form() { Text = btnLicense.Text, Size = new Size(640, 480), StartPosition = FormStartPosition.CenterParent })
            {
                var textBox = new TextBox()
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Both,
                    Dock = DockStyle.Fill,
                    Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n"),
                };
                form.Controls.Add(textBox);
                form.ShowDialog(this);
            }
        }
        #endregion
    }
}
