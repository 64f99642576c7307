/*
 * Runs a problem-report dialog whose three cascading combo boxes are filled from a JSON tree read
 * at construction, with box 1 depending on box 0's choice and box 2 on both. Loading the form asks
 * the parent to start a "Report" dump. Clicking Generate Report polls until that dump ends or
 * about 41 seconds pass, then asks for the latest logs folder and uploads each checked attachment
 * into it. It then posts the chosen problem path and free text as the event description and
 * requests log collection. Failures are written to the logger rather than shown to the user.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WtfPlugin.Net.Api.Service.Logger;

namespace syrelia.AppContext
{
    /// <summary>
    /// Every call to the request handler reuses the same injected HttpClient.
    /// </summary>
    public class ReportDetails : Form
    {
        private SystrayApplicationContext m_parent;
        private PopupForm m_popup;
        /// <summary>
        /// Holds bare file names added by OnAttachFiles; the upload loop reads full paths from the
        /// list box's checked items instead, and this list is only cleared after a submit.
        /// </summary>
        private List<string> attachedFilesList = new List<string>();
        private IHandleRequest m_handleR;
        private HttpClient m_httpClient;
        private ILogger m_logger;
        /// <summary>
        /// Parsed JSON tree: a root "Label" and an array under ReportDetailsStr whose entries carry
        /// Name, Label and Options, each option nesting the same shape one level deeper.
        /// </summary>
        dynamic m_ReportDetails;
        /// <summary>
        /// Controls are built before the JSON is read; a missing or unreadable file at the fixed
        /// install path makes StreamReader or the parser throw out of the constructor.
        /// </summary>
        internal ReportDetails(SystrayApplicationContext parent, IHandleRequest handleR, HttpClient httpClient, PopupForm popup, ILogger logger)
        {
            m_parent = parent;
            m_handleR = handleR;
            m_popup = popup;
            m_httpClient = httpClient;
            m_logger = logger;
            InitializeComponent();
            using (StreamReader i_file = new StreamReader(Path.Combine(@"C:\Program Files\Intel\PRINEREL2\Systray", @"ReportDetails.json")))
            {
                string jsonUI = i_file.ReadToEnd();
                this.m_ReportDetails = JsonConvert.DeserializeObject<dynamic>(jsonUI);
            }
        }
        /// <summary>
        /// Only grows the width: starts from the current DropDownWidth and takes the widest
        /// measured item plus a scroll bar allowance. Example: width 211, widest item measuring 240
        /// px, 10 items with MaxDropDownItems 8 and a 17 px scroll bar gives 257.
        /// </summary>
        void AdjustWidthComboBox_DropDown(object sender)
        {
            ComboBox senderComboBox = (ComboBox)sender;
            int width = senderComboBox.DropDownWidth;  // width of longest item
            Graphics g = senderComboBox.CreateGraphics();
            Font font = senderComboBox.Font;
            // A scroll bar appears only when there are more items than the drop-down shows, so
            // only then is its width added.
            int vertScrollBarWidth =
                (senderComboBox.Items.Count > senderComboBox.MaxDropDownItems)
                ? SystemInformation.VerticalScrollBarWidth : 0;

            int newWidth;
            foreach (string s in ((ComboBox)sender).Items)
            {
                newWidth = (int)g.MeasureString(s, font).Width
                    + vertScrollBarWidth;
                if (width < newWidth) width = newWidth;
            }
            // Setting Width too keeps the closed box as wide as its list.
            senderComboBox.DropDownWidth = width;
            senderComboBox.Width = width;
        }
        private void ReportDetails_Load(object sender, EventArgs e)
        {
            try
            {
                // The dump started here is what WaitDumpDone later waits on.
                m_parent.DumpAsync("Report");
                reportDetailsComboBox0.Text = m_ReportDetails["Label"];
                // Items are added in array order, so a selected index in box 0 is also the index
                // into this array.
                foreach (var item in m_ReportDetails[ReportDetailsStr])
                {
                    reportDetailsComboBox0.Items.Add((string)item.Name);
                }
                if (reportDetailsComboBox0.Items.Count == 0)
                {
                    m_logger?.Error("ReportDetails_Load error: Empty data.");
                }
            }
            catch (Exception ex)
            {
                m_logger?.Error("ReportDetails_Load exception: " + ex.Message);
            }
        }
        /// <summary>
        /// A new top-level choice invalidates both lower levels, so both are cleared and hidden
        /// before box 1 is rebuilt.
        /// </summary>
        void reportDetailsComboBox0_IndexChanged(Object sender, EventArgs e)
        {
            try
            {
                reportDetailsComboBox2.Visible = false;
                reportDetailsComboBox2.Items.Clear();
                reportDetailsComboBox1.Visible = false;
                reportDetailsComboBox1.Items.Clear();
                if (reportDetailsComboBox0.SelectedIndex != -1)
                {
                    var categoryData = m_ReportDetails[ReportDetailsStr][reportDetailsComboBox0.SelectedIndex];
                    foreach (var item in categoryData.Options)
                    {
                        reportDetailsComboBox1.Items.Add((string)item.Name);
                    }
                    // With no options, box 1 stays hidden and empty, which ends the chain at one
                    // level.
                    if (reportDetailsComboBox1.Items.Count == 0)
                    {
                        m_logger?.Error("ReportDetails_Load error: Empty data.");
                        return;
                    }
                    reportDetailsComboBox1.Visible = true;
                    // Setting Text after the items shows the category's label as the prompt
                    // without selecting an item.
                    reportDetailsComboBox1.Text = categoryData["Label"];
                }
            }
            catch (Exception ex)
            {
                m_logger?.Error("reportDetailsComboBox0_IndexChanged exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Box 2 has no selection handler, so this is the last level; its path indexes box 0's and
        /// box 1's selections in turn.
        /// </summary>
        void reportDetailsComboBox1_IndexChanged(Object sender, EventArgs e)
        {
            try
            {
                reportDetailsComboBox2.Items.Clear();
                reportDetailsComboBox2.Visible = false;
                if (reportDetailsComboBox1.SelectedIndex != -1)
                {
                    var categoryData = m_ReportDetails[ReportDetailsStr][reportDetailsComboBox0.SelectedIndex].Options[reportDetailsComboBox1.SelectedIndex];
                    foreach (var item in categoryData.Options)
                    {
                        reportDetailsComboBox2.Items.Add((string)item.Name);
                    }
                    if (reportDetailsComboBox2.Items.Count == 0)
                    {
                        m_logger?.Error("ReportDetails_Load error: Empty data.");
                        return;
                    }
                    reportDetailsComboBox2.Visible = true;
                    reportDetailsComboBox2.Text = categoryData["Label"];
                }
            }
            catch (Exception ex)
            {
                m_logger?.Error("reportDetailsComboBox1_IndexChanged exception: " + ex.Message);
            }
        }
        void reportDetailsComboBox0_DropDown(object sender, EventArgs e)
        {
            AdjustWidthComboBox_DropDown(reportDetailsComboBox0);
        }
        void reportDetailsComboBox1_DropDown(object sender, EventArgs e)
        {
            AdjustWidthComboBox_DropDown(reportDetailsComboBox1);
        }
        void reportDetailsComboBox2_DropDown(object sender, EventArgs e)
        {
            AdjustWidthComboBox_DropDown(reportDetailsComboBox2);
        }
        /// <summary>
        /// The window closes first, then the dump wait, logs-folder lookup, uploads and description
        /// post run in order.
        /// </summary>
        private async void generateReportButton_Click(object sender, EventArgs e)
        {
            Close();
            try
            {
                // The wait's result is ignored: the report goes ahead even after a timeout or a
                // failed poll.
                await WaitDumpDone();
            }
            catch (Exception ex)
            {
                m_logger?.Error(ex.ToString());
            }
            // Pre-filled so later steps can still call res.message.ToString() if the logs-folder
            // request throws; logs_name is then an empty string.
            ResponseModel res = new ResponseModel { result = false, message = "" };
            SendReportData data = new SendReportData
            {
                problem = reportDetailsComboBox0.Text + " -> " + reportDetailsComboBox1.Text + " -> " + reportDetailsComboBox2.Text,
                details = additionalInfoTextBox.Text
            };
            try
            {
                string command = "actors/get_latest_logs_folder";
                res = await m_handleR.GenericGetReq(command, m_httpClient);
                if (res.result)
                {
                    m_logger?.Info(string.Format("get_latest_logs_folder returned {0}", res.message.ToString()));

                    if (attachedFilesListBox.CheckedItems.Count > 0)
                    {
                        // Attachments end up in an "attached_files" folder inside the logs folder
                        // named by the server.
                        string dirName = System.IO.Path.Combine(res.message.ToString(), "attached_files");
                        if (!Directory.Exists(dirName))
                        {
                            Directory.CreateDirectory(dirName);
                        }
                        command = "gtw/upload_folder";
                        ResponseModel uploadFolderRes = await m_handleR.GenericGetReq(command, m_httpClient);
                        if (uploadFolderRes.result)
                        {
                            // The response message is itself JSON naming the server's upload
                            // folder, which UploadFile treats as the place the sent file lands.
                            UploadFolderData UploadFolder = JsonConvert.DeserializeObject<UploadFolderData>(uploadFolderRes.message.ToString());
                            foreach (string file in attachedFilesListBox.CheckedItems)
                            {
                                // Each file has its own try, so one failed upload is logged and
                                // the rest still run.
                                try
                                {
                                    await UploadFile(file, dirName, UploadFolder.upload_folder);
                                }
                                catch (Exception ex)
                                {
                                    m_logger?.Error(ex.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger?.Error(ex.ToString());
            }
            try
            {
                // data is serialized to a JSON string first, so it arrives as a string field
                // nested inside the posted object.
                object obj = new { logs_name = res.message.ToString(), data = JsonConvert.SerializeObject(data, Formatting.Indented) };
                string command = "prinerel/set_event_description";
                await m_handleR.GenericPostReq(command, new StringContent(JsonConvert.SerializeObject(obj, Formatting.Indented)), m_httpClient);
                // Not awaited: the collect request is started and the handler carries on to clear
                // and close.
                SendUploadReportCommand();
                attachedFilesList.Clear();
                Close();
            }
            catch (Exception ex)
            {
                m_logger?.Error(ex.ToString());
            }
        }
        /// <summary>
        /// async void, so callers cannot await it and any exception it raises is not caught by
        /// their try block.
        /// </summary>
        private async void SendUploadReportCommand()
        {
            string command = "deployer/logs/collect";
            await m_handleR.GenericGetReq(command, m_httpClient);
        }
        /// <summary>
        /// Returns true once a poll reports no dump in progress, false on a failed request or after
        /// the count runs out.
        /// </summary>
        private async Task<bool> WaitDumpDone()
        {
            bool isDumpInProgress = true;
            string command = "actors/get_dump_in_progress";
            int count = 0;
            // count runs 0..40, so there are at most 41 one-second waits and polls; a false
            // reported by the 41st poll still ends the loop and returns false.
            while (count <= 40)  // check for dump to end, maximum for 40 sec
            {
                // Starts as true, so the first iteration always waits and polls before it can
                // return.
                if (!isDumpInProgress)
                    return true;
                count++;
                await Task.Delay(1000);
                ResponseModel res = await m_handleR.GenericGetReq(command, m_httpClient);
                if (!res.result)
                    break;
                // The response message is read dynamically and must hold a boolean
                // isDumpInProgress.
                isDumpInProgress = (bool)res.message.isDumpInProgress;
            }
            return false;
        }
        private void ReportDetails_Close(object sender, FormClosedEventArgs e)
        {
        }
        /// <summary>
        /// Posts the file as a multipart field "attached" under its bare name, then moves the same
        /// name from tmpPath into destPath.
        /// </summary>
        private async Task UploadFile(string file, string destPath, string tmpPath)
        {
            string actionRequest = "gtw/upload";
            try
            {
                m_logger?.Info("Upload attached file " + file);
                using (MultipartFormDataContent form = new MultipartFormDataContent())
                {
                    using (StreamContent content = new StreamContent(System.IO.File.OpenRead(file)))
                    {
                        // The whole file is read into memory before sending.
                        form.Add(new ByteArrayContent(content.ReadAsByteArrayAsync().Result), "attached", System.IO.Path.GetFileName(file));
                    }
                    await m_handleR.GenericPostReq(actionRequest, form, m_httpClient);
                    m_logger?.Info("Finished Upload attached file " + file);
                }
                // move it to dest
                string filename = System.IO.Path.GetFileName(file);
                // File.Move throws if the file is absent from tmpPath or already exists in
                // destPath; the catch below logs it.
                System.IO.File.Move(System.IO.Path.Combine(tmpPath, filename), System.IO.Path.Combine(destPath, filename));
            }
            catch (Exception ex)
            {
                m_logger?.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Runs on the STA thread started by attachFilesButton_Click, so list-box updates go
        /// through Invoke when the box's handle belongs to the UI thread.
        /// </summary>
        private void OnAttachFiles()
        {
            try
            {
                this.attachFilesDialog.Multiselect = true;
                if (DialogResult.OK == this.attachFilesDialog.ShowDialog())
                {
                    if (this.attachFilesDialog.FileNames.Length > 0)
                    {
                        foreach (string file in this.attachFilesDialog.FileNames)
                        {
                            this.attachedFilesList.Add(System.IO.Path.GetFileName(file));
                            if (this.attachedFilesListBox.InvokeRequired)
                            {
                                this.Invoke(new MethodInvoker(delegate ()
                                {
                                    // Full paths go into the list box, checked by default, because
                                    // uploads read the checked entries as file paths.
                                    this.attachedFilesListBox.Items.Add(file, CheckState.Checked);
                                    this.attach_files_button.Text = "Attach Files(" + this.attachedFilesListBox.CheckedItems.Count + " files)";
                                }));
                            }
                            else
                            {
                                this.attachedFilesListBox.Items.Add(file, CheckState.Checked);
                                this.attach_files_button.Text = "Attach Files(" + this.attachedFilesListBox.CheckedItems.Count + " files)";
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// OpenFileDialog needs a single-threaded apartment, so the dialog runs on a new STA thread
        /// and this handler returns at once.
        /// </summary>
        private void attachFilesButton_Click(object sender, EventArgs e)
        {
            Thread thread = new Thread(new ThreadStart(OnAttachFiles));
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
        }
        /// <summary>
        /// Refreshes the attachment count in the button text from the checked items.
        /// </summary>
        private void attachedFilesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.attach_files_button.Text = "Attach Files(" + this.attachedFilesListBox.CheckedItems.Count + " files)";
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Disposes designer components only on explicit disposal, then lets the base form release
        /// its handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Boxes 1 and 2 start hidden and are shown by the index handlers once they have items.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportDetails));
            this.generate_report_button = new System.Windows.Forms.Button();
            this.attach_files_button = new System.Windows.Forms.Button();
            this.attachedFilesListBox = new System.Windows.Forms.CheckedListBox();
            this.attachFilesDialog = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.reportDetailsComboBox1 = new System.Windows.Forms.ComboBox();
            this.reportDetailsComboBox2 = new System.Windows.Forms.ComboBox();
            this.reportDetailsComboBox0 = new System.Windows.Forms.ComboBox();
            this.additionalInfoTextBox = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // generate_report_button
            // 
            this.generate_report_button.Location = new System.Drawing.Point(369, 273);
            this.generate_report_button.Margin = new System.Windows.Forms.Padding(4);
            this.generate_report_button.Name = "generate_report_button";
            this.generate_report_button.Size = new System.Drawing.Size(160, 46);
            this.generate_report_button.TabIndex = 0;
            this.generate_report_button.Text = "Generate Report";
            this.generate_report_button.UseVisualStyleBackColor = true;
            this.generate_report_button.Click += new System.EventHandler(this.generateReportButton_Click);
            // 
            // attach_files_button
            // 
            this.attach_files_button.Location = new System.Drawing.Point(369, 226);
            this.attach_files_button.Margin = new System.Windows.Forms.Padding(4);
            this.attach_files_button.Name = "attach_files_button";
            this.attach_files_button.Size = new System.Drawing.Size(160, 46);
            this.attach_files_button.TabIndex = 1;
            this.attach_files_button.Text = "Attach Files";
            this.attach_files_button.UseVisualStyleBackColor = true;
            this.attach_files_button.Click += new System.EventHandler(this.attachFilesButton_Click);
            // 
            // attachedFilesListBox
            // 
            this.attachedFilesListBox.FormattingEnabled = true;
            this.attachedFilesListBox.HorizontalScrollbar = true;
            this.attachedFilesListBox.Location = new System.Drawing.Point(17, 226);
            this.attachedFilesListBox.Name = "attachedFilesListBox";
            this.attachedFilesListBox.Size = new System.Drawing.Size(345, 94);
            this.attachedFilesListBox.TabIndex = 3;
            this.attachedFilesListBox.SelectedIndexChanged += new System.EventHandler(this.attachedFilesListBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 206);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 17);
            this.label1.TabIndex = 4;
            this.label1.Text = "Attached Files:";
            // 
            // reportDetailsComboBox1
            // 
            this.reportDetailsComboBox1.Location = new System.Drawing.Point(0, 70);
            this.reportDetailsComboBox1.Name = "reportDetailsComboBox1";
            this.reportDetailsComboBox1.Size = new System.Drawing.Size(211, 24);
            this.reportDetailsComboBox1.TabIndex = 5;
            this.reportDetailsComboBox1.Visible = false;
            this.reportDetailsComboBox1.SelectedIndexChanged += new System.EventHandler(this.reportDetailsComboBox1_IndexChanged);
            this.reportDetailsComboBox1.DropDown += new System.EventHandler(this.reportDetailsComboBox1_DropDown);
            // 
            // reportDetailsComboBox2
            // 
            this.reportDetailsComboBox2.Location = new System.Drawing.Point(0, 116);
            this.reportDetailsComboBox2.Name = "reportDetailsComboBox2";
            this.reportDetailsComboBox2.Size = new System.Drawing.Size(211, 24);
            this.reportDetailsComboBox2.TabIndex = 6;
            this.reportDetailsComboBox2.Visible = false;
            this.reportDetailsComboBox2.DropDown += new System.EventHandler(this.reportDetailsComboBox2_DropDown);
            // 
            // reportDetailsComboBox0
            // 
            this.reportDetailsComboBox0.Location = new System.Drawing.Point(0, 29);
            this.reportDetailsComboBox0.Name = "reportDetailsComboBox0";
            this.reportDetailsComboBox0.Size = new System.Drawing.Size(211, 24);
            this.reportDetailsComboBox0.TabIndex = 7;
            this.reportDetailsComboBox0.SelectedIndexChanged += new System.EventHandler(this.reportDetailsComboBox0_IndexChanged);
            this.reportDetailsComboBox0.DropDown += new System.EventHandler(this.reportDetailsComboBox0_DropDown);
            // 
            // additionalInfoTextBox
            // 
            this.additionalInfoTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.additionalInfoTextBox.Location = new System.Drawing.Point(0, 163);
            this.additionalInfoTextBox.Name = "additionalInfoTextBox";
            this.additionalInfoTextBox.Size = new System.Drawing.Size(512, 44);
            this.additionalInfoTextBox.TabIndex = 8;
            this.additionalInfoTextBox.Text = "";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.additionalInfoTextBox);
            this.panel1.Controls.Add(this.reportDetailsComboBox1);
            this.panel1.Controls.Add(this.reportDetailsComboBox2);
            this.panel1.Controls.Add(this.reportDetailsComboBox0);
            this.panel1.Location = new System.Drawing.Point(17, 13);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(512, 210);
            this.panel1.TabIndex = 9;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(170, 17);
            this.label3.TabIndex = 10;
            this.label3.Text = "Please describe an issue:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 143);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(148, 17);
            this.label2.TabIndex = 10;
            this.label2.Text = "Additional Information:";
            // 
            // ReportDetails
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(544, 332);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.attachedFilesListBox);
            this.Controls.Add(this.attach_files_button);
            this.Controls.Add(this.generate_report_button);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ReportDetails";
            this.Text = "Report Details";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ReportDetails_Close);
            this.Load += new System.EventHandler(this.ReportDetails_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Key of the category array in the JSON tree.
        /// </summary>
        private const string ReportDetailsStr = "Report Details";
        private Button generate_report_button;
        private Button attach_files_button;
        private OpenFileDialog attachFilesDialog;
        private CheckedListBox attachedFilesListBox;
        private Label label1;
        private ComboBox reportDetailsComboBox1;
        private ComboBox reportDetailsComboBox2;
        private ComboBox reportDetailsComboBox0;
        private RichTextBox additionalInfoTextBox;
        private Panel panel1;
        private Label label3;
        private Label label2;
    }
}
