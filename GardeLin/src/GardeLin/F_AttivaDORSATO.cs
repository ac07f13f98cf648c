/*
 * Runs a licence activation form over an installations table and also registers the machine,
 * checks for updates and launches an updater. On load the form shows the row for the processor id
 * given to the constructor. The confirm button checks the typed key as a Guid and refuses a key
 * without a row or whose row has an e-mail. It then writes a one-year expiry, the key and the
 * e-mail into this machine's row and calls DeleteLicenzaAttivata with the key. CheckSOLMEREN
 * builds a composite machine id with CercaHDUSB, creates or refreshes that machine's row and
 * returns a flag. CheckUpdate and b_aggiorna_ItemClick compare a remote file date with the local
 * one and start the updater elevated.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using System.Management;
using Microsoft.Win32;
using GardeLin.DS_SOLMERENTableAdapters;
using System.Net;
using System.Diagnostics;
using System.IO;
#pragma warning disable CS0169 
namespace GardeLin
    {
    public class F_AttivaDORSATO : RibbonForm
        {
        /// <summary>
        /// Id passed to the constructor; only the load handler and the confirm button use it to
        /// look up rows.
        /// </summary>
        String g_processorid = "";
        /// <summary>
        /// Composite id built by CercaHDUSB and used by CheckSOLMEREN, distinct from g_processorid
        /// above.
        /// </summary>
        public String g_processorID = "";
        /// <summary>
        /// AI_COMANDO value read by the last CheckSOLMEREN run that reached the row; empty
        /// otherwise.
        /// </summary>
        public String g_comando = "";
        /// <summary>
        /// Must be assigned by the caller before b_aggiorna_ItemClick runs, which logs through it.
        /// </summary>
        public COpzioni copz;
        public F_AttivaDORSATO(String processorid)
            {
            g_processorid = processorid;    
            InitializeComponent();
            }
        void LogLabels(Object cont, bool append)
            {
            StreamWriter oSW;
            if (append)
                oSW = new StreamWriter("C:\\TEMP\\akbl.log", true);
            else
                oSW = new StreamWriter("C:\\TEMP\\akbl.log");
            
            // Writes one "name;role;text" line per direct child control; controls nested inside
            // containers are not visited.
            for(int i=0;i<this.Controls.Count;i++)
                {
                oSW.WriteLine(this.Controls[i].Name + ";" + this.Controls[i].AccessibilityObject.Role.ToString() + ";" + this.Controls[i].Text);
                }
            oSW.Close();  
            }
        private void F_AttivaDORSATO_Load(object sender, EventArgs e)
            {
            // The licence server may not answer: the window then opens with empty fields.
            try
                {
                this.aK_INSTALLAZIONITableAdapter.FillByCPU(this.dS_SOLMEREN.AK_INSTALLAZIONI, g_processorid);
                }
            catch (System.Exception)
                {
                }
            // ClearBeforeFill is set in InitializeComponent, so after a failed fill the table is
            // empty and the fields stay blank.
            if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count >0)
                {
                t_cod.Text = this.dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["IDCLIENTE"].ToString();
                t_licenza.Text = this.dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["LICENZA"].ToString();
                t_mail.Text = this.dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["EMAIL"].ToString();
                try
                    {
                    // A DBNull DATASCAD cannot be converted and throws; the catch then leaves the
                    // date editor as it was.
                    d_scad.DateTime = Convert.ToDateTime(this.dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["DATASCAD"]);
                    }
                catch
                    {
                    }
                // A row that already holds a key disables confirm, so activation cannot be
                // repeated from this form.
                if(t_licenza.Text!="")
                    b_ok.Enabled=false;
                }
            }

        private void b_exit_ItemClick(object sender, ItemClickEventArgs e)
            {
            this.Close();
            }

        private void b_ok_ItemClick(object sender, ItemClickEventArgs e)
            {
            if(t_licenza.Text=="")
                {
                System.Windows.Forms.MessageBox.Show(GardeLin.Properties.Resources.FAtt_msg01);
                return;
                }
            Guid vg;
            try
                {
                // The Guid constructor throws on any text that is not a Guid, which shows the same
                // message as an empty key.
                vg= new Guid(t_licenza.Text);
                }
            catch (Exception)
                {
                System.Windows.Forms.MessageBox.Show(GardeLin.Properties.Resources.FAtt_msg01, GardeLin.Properties.Resources.msg_attenzione);
                return;
                }
            // A licence server that does not answer refuses the key, as an unknown key is refused.
            try
                {
                aK_INSTALLAZIONITableAdapter.FillByCpuLic(this.dS_SOLMEREN.AK_INSTALLAZIONI,vg);
                }
            catch (System.Exception)
                {
                dS_SOLMEREN.AK_INSTALLAZIONI.Clear();
                }
            if(dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count<1)
                {
                System.Windows.Forms.MessageBox.Show(GardeLin.Properties.Resources.FAtt_msg02, GardeLin.Properties.Resources.msg_attenzione);
                return;
                }
            // A key whose row already carries an e-mail is refused.
            if(!dS_SOLMEREN.AK_INSTALLAZIONI[0].IsEMAILNull())
                {
                System.Windows.Forms.MessageBox.Show( GardeLin.Properties.Resources.FAtt_msg03, GardeLin.Properties.Resources.msg_attenzione);
                return;
                }

            // This refill replaces the key's row with this machine's row, so every Rows[0] below
            // is the machine row; unlike the earlier fills it is not inside a try.
            aK_INSTALLAZIONITableAdapter.FillByCPU(dS_SOLMEREN.AK_INSTALLAZIONI,g_processorid);
            if(dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count<1)
                {
                System.Windows.Forms.MessageBox.Show("Error 0x0001 in activation process.", "ATTENTION");
                return;
                }

            // Expiry is midnight one year after today; AddYears turns 29 February into 28 February
            // of the next year.
            dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["DATASCAD"] = System.DateTime.Now.Date.AddYears(1); 
            dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["LICENZA"] = t_licenza.Text;
            dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["EMAIL"] = t_mail.Text;
            dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["IDCLIENTE"] = "";
            // The machine row is saved before the key row is deleted.
            aK_INSTALLAZIONITableAdapter.Update(dS_SOLMEREN.AK_INSTALLAZIONI);
            aK_INSTALLAZIONITableAdapter.DeleteLicenzaAttivata(vg);
            System.Windows.Forms.MessageBox.Show( GardeLin.Properties.Resources.FAtt_msg04);
             this.Close();
            }

        /// <summary>
        /// Validate commits the focused editor and EndEdit pushes it into the dataset before
        /// UpdateAll writes the changes.
        /// </summary>
        private void aK_INSTALLAZIONIBindingNavigatorSaveItem_Click(object sender, EventArgs e)
            {
            this.Validate();
            this.aK_INSTALLAZIONIBindingSource.EndEdit();
            this.tableAdapterManager.UpdateAll(this.dS_SOLMEREN);
            }

        private void CercaHDUSB(object sender, EventArgs e)
            {
            //Define our select statement
            SelectQuery sQuery = new SelectQuery("Win32_Processor");
            //Instantiate an mgmtClass object with our select query
            ManagementObjectSearcher mgmtSearcher = new ManagementObjectSearcher(sQuery);
            // Only the first processor reported is used; the assignment also resets the field
            // before the parts below are appended.
            foreach (ManagementObject mgmtObj in mgmtSearcher.Get())
                {
                this.g_processorID = mgmtObj["ProcessorId"].ToString();
                break;
                }
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection information = searcher.Get();
            String baseboardserial="";
            // With several boards the last serial wins; with none, or a null serial, the part is
            // empty, e.g. processor "P1" and volume "V1" give "P1**V1".
            foreach (ManagementObject info in information)
                baseboardserial = (String)info["SerialNumber"];

            g_processorID+="*"+ baseboardserial;

            String disk = "C"; //Change the disk to whatever you want
            // Throws if there is no C: volume. CheckSOLMEREN's catch absorbs this.
            ManagementObject disk1 = new ManagementObject(@"win32_logicaldisk.deviceid=""" + disk + @":""");
            disk1.Get();
            String volumeSerial = disk1["VolumeSerialNumber"].ToString();

            // Example result: processor "P1", board "B1", volume "V1" give "P1*B1*V1".
            g_processorID += "*" + volumeSerial;


            }

        public bool CheckSOLMEREN(int forza,DateTime lastaccess,bool free,String server,String user ,int verdb)
            {
            bool r = free;

            try
                {
                TimeSpan checkta = DateTime.Now - lastaccess;

                // Within a day of the last access and without forza, e.g. ten hours earlier, the
                // free argument comes back unchanged with no hardware or database query.
                if (checkta.TotalDays < 1 && forza==0)
                    {
                    return r;
                    }

                // More than eight days since the last access sets the flag, e.g. nine days gives
                // true, unless a licence found below clears it.
                if (checkta.TotalDays > 8)
                    r = true;
                CercaHDUSB(null,null);

                aK_INSTALLAZIONITableAdapter.FillByCPU(this.dS_SOLMEREN.AK_INSTALLAZIONI, g_processorID);
                // An unknown machine gets a new row holding only CPUID. The refill then loads the
                // saved row back from the table.
                if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count == 0)
                    {
                    DS_SOLMEREN.AK_INSTALLAZIONIRow rp = dS_SOLMEREN.AK_INSTALLAZIONI.NewAK_INSTALLAZIONIRow();
                    rp.CPUID = g_processorID;
                    dS_SOLMEREN.AK_INSTALLAZIONI.AddAK_INSTALLAZIONIRow(rp);
                    aK_INSTALLAZIONITableAdapter.Update(dS_SOLMEREN.AK_INSTALLAZIONI);
                    aK_INSTALLAZIONITableAdapter.FillByCPU(this.dS_SOLMEREN.AK_INSTALLAZIONI, g_processorID);
                    }
                // Guards against the refill still returning nothing.
                if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count > 0)
                    {
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["DATA_UC"] = System.DateTime.Now;
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["URLWEBDAV"] = server; 
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["USERNAME"] = user; 
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AK_VER"] = Application.ProductVersion.ToString();
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AK_DBVER"] = verdb;
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AI_NOMEPC"] = Environment.MachineName;

                    g_comando = "";
                    try
                        {
                        // A DBNull value becomes an empty string; the catch covers a missing
                        // column.
                        g_comando = dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AI_COMANDO"].ToString();
                        }
                    catch {
                        }
                    aK_INSTALLAZIONITableAdapter.Update(dS_SOLMEREN.AK_INSTALLAZIONI);

                    // A non-empty LICENZA gives false whatever the age; a null one reads as "" and
                    // leaves the flag as it was.
                    if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["LICENZA"].ToString() != "")
                        r = false;
                    }
                }
            catch (System.Exception)
                {
                // On any failure the flag keeps what was set so far, with the eight-day rule
                // applied again.
                try
                    {
                    TimeSpan checkta = DateTime.Now - lastaccess;
                    if (checkta.TotalDays > 8)
                        r = true;
                    }
                catch
                    {
                    }
                }
            return r;
            }
        public bool CheckUpdate(object sender, EventArgs e)
            {
            // Relative paths below, such as "dorsato.txt", resolve against the current directory, so
            // it is moved to the executable's folder first.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://www.vendor-updates.example/app/dorsato/dorsato.txt");
            HttpWebResponse resp = null;
            try
                {
                resp = (HttpWebResponse)req.GetResponse();
                }
            catch (System.Exception)
                {
                }
            if (resp == null)
                return false;
            // Returns true when the server's Last-Modified is newer than the local dorsato.txt write
            // time. With no local file, myud stays MinValue, so any reachable server reports an
            // update. A failed request returns false.
            DateTime ud = resp.LastModified;
            // Only the Last-Modified header is needed, so the response is closed before the local
            // file is checked.
            resp.Close();
            DateTime myud = DateTime.MinValue;
            
            if(File.Exists("dorsato.txt"))
                myud = System.IO.File.GetLastWriteTime("dorsato.txt");
            if (ud > myud)
                return true;
            return false;
            }
        public void b_aggiorna_ItemClick(object sender, ItemClickEventArgs e)
            {
            Boolean admin = true;
            String[] param = Environment.GetCommandLineArgs();
            String fupdate="abkupdate.exe";
            String cur = Path.GetDirectoryName(param[0]);

            // The log records the starting directory and executable folder before the directory
            // changes.
            copz.WriteLog(1, "b_aggiorna_ItemClick", "Start da "+Environment.CurrentDirectory+" args[0]="+param[0]+" Cartella: "+cur);

            // The File.Exists checks and the relative file name given to Process depend on this
            // directory change.
            Directory.SetCurrentDirectory(cur);

            try
                {
                // Prefers abkupdate.exe and falls back to MiteVex.exe. Windows file names are
                // case-insensitive, so the differing case still matches.
                if (File.Exists("mitevex.exe") || File.Exists("abkupdate.exe"))
                    {
                    if (!File.Exists("abkupdate.exe"))
                        fupdate="MiteVex.exe";
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = fupdate;
                    p.StartInfo.Arguments = "0";
                    // With shell execution, "runas" asks Windows for elevation; declining the
                    // prompt makes Start throw, which is logged, shown and ends the handler.
                    p.StartInfo.Verb = "runas";
                    

                    if (admin)
                        {
                        p.StartInfo.Arguments = "0 ";
                        }
                    bool result;
                    try
                        {
                        result = p.Start();
                        copz.WriteLog(1, "b_aggiorna_ItemClick", "Start "+fupdate+" ok= " +result.ToString());

                        }
                    catch (System.Exception ex)
                        {
                        copz.WriteLog(1, "b_aggiorna_ItemClick", "Errore: "+ex.Message);
                        System.Windows.Forms.MessageBox.Show("Errore: " + ex.Message);
                        return;
                        }

                    // The form closes as soon as the updater starts, without waiting for it.
                    if (admin)
                        {
                        this.Close();
                        }
                    else
                        p.WaitForExit();
                    }
                }
            catch (System.Exception)
                {

                }
            }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.BarButtonItem b_exit;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit t_cod;
        private DevExpress.XtraEditors.TextEdit t_licenza;
        private DevExpress.XtraEditors.LabelControl l_licenza;
        private DevExpress.XtraEditors.TextEdit t_mail;
        private DevExpress.XtraEditors.LabelControl l_mail;
        private DevExpress.XtraBars.BarButtonItem b_ok;
        /// <summary>
        /// Shared by every method; each Fill clears AK_INSTALLAZIONI first, so Rows[0] always
        /// refers to the latest query.
        /// </summary>
        private DS_SOLMEREN dS_SOLMEREN;
        private System.Windows.Forms.BindingSource aK_INSTALLAZIONIBindingSource;
        private GardeLin.DS_SOLMERENTableAdapters.AK_INSTALLAZIONITableAdapter aK_INSTALLAZIONITableAdapter;
        private GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager tableAdapterManager;
        private DevExpress.XtraEditors.LabelControl l_scadenza;
        private DevExpress.XtraEditors.DateEdit d_scad;

        /// <summary>
        /// Disposes the container holding the binding source before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }

        /// <summary>
        /// Builds the ribbon with confirm and exit buttons and a read-only expiry date editor, and
        /// wires the button and load handlers. It also sets the table adapter to clear the table
        /// before each fill, which the Rows[0] logic elsewhere depends on.
        /// </summary>
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(F_AttivaDORSATO));
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.b_exit = new DevExpress.XtraBars.BarButtonItem();
            this.b_ok = new DevExpress.XtraBars.BarButtonItem();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.t_cod = new DevExpress.XtraEditors.TextEdit();
            this.t_licenza = new DevExpress.XtraEditors.TextEdit();
            this.l_licenza = new DevExpress.XtraEditors.LabelControl();
            this.t_mail = new DevExpress.XtraEditors.TextEdit();
            this.l_mail = new DevExpress.XtraEditors.LabelControl();
            this.dS_SOLMEREN = new DS_SOLMEREN();
            this.aK_INSTALLAZIONIBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.aK_INSTALLAZIONITableAdapter = new GardeLin.DS_SOLMERENTableAdapters.AK_INSTALLAZIONITableAdapter();
            this.tableAdapterManager = new GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager();
            this.l_scadenza = new DevExpress.XtraEditors.LabelControl();
            this.d_scad = new DevExpress.XtraEditors.DateEdit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_cod.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_licenza.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_mail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aK_INSTALLAZIONIBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_scad.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_scad.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            resources.ApplyResources(this.ribbonControl1, "ribbonControl1");
            this.ribbonControl1.ApplicationButtonImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("ribbonControl1.ApplicationButtonImageOptions.Image")));
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.ExpandCollapseItem.ImageOptions.ImageIndex = ((int)(resources.GetObject("ribbonControl1.ExpandCollapseItem.ImageOptions.ImageIndex")));
            this.ribbonControl1.ExpandCollapseItem.ImageOptions.LargeImageIndex = ((int)(resources.GetObject("ribbonControl1.ExpandCollapseItem.ImageOptions.LargeImageIndex")));
            this.ribbonControl1.ExpandCollapseItem.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("ribbonControl1.ExpandCollapseItem.ImageOptions.SvgImage")));
            this.ribbonControl1.ExpandCollapseItem.SearchTags = resources.GetString("ribbonControl1.ExpandCollapseItem.SearchTags");
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.ribbonControl1.ExpandCollapseItem,
                this.ribbonControl1.SearchEditItem,
                this.b_exit,
                this.b_ok});
            this.ribbonControl1.MaxItemId = 3;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
                this.ribbonPage1});
            this.ribbonControl1.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonControlStyle.Office2007;
            this.ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Show;
            this.ribbonControl1.ToolbarLocation = DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Hidden;
            // 
            // b_exit
            // 
            resources.ApplyResources(this.b_exit, "b_exit");
            this.b_exit.Id = 1;
            this.b_exit.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.Image")));
            this.b_exit.ImageOptions.ImageIndex = ((int)(resources.GetObject("b_exit.ImageOptions.ImageIndex")));
            this.b_exit.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.LargeImage")));
            this.b_exit.ImageOptions.LargeImageIndex = ((int)(resources.GetObject("b_exit.ImageOptions.LargeImageIndex")));
            this.b_exit.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("b_exit.ImageOptions.SvgImage")));
            this.b_exit.Name = "b_exit";
            this.b_exit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_exit_ItemClick);
            // 
            // b_ok
            // 
            resources.ApplyResources(this.b_ok, "b_ok");
            this.b_ok.Id = 2;
            this.b_ok.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_ok.ImageOptions.Image")));
            this.b_ok.ImageOptions.ImageIndex = ((int)(resources.GetObject("b_ok.ImageOptions.ImageIndex")));
            this.b_ok.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_ok.ImageOptions.LargeImage")));
            this.b_ok.ImageOptions.LargeImageIndex = ((int)(resources.GetObject("b_ok.ImageOptions.LargeImageIndex")));
            this.b_ok.ImageOptions.SvgImage = ((DevExpress.Utils.Svg.SvgImage)(resources.GetObject("b_ok.ImageOptions.SvgImage")));
            this.b_ok.Name = "b_ok";
            this.b_ok.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_ok_ItemClick);
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
                this.ribbonPageGroup1});
            this.ribbonPage1.Name = "ribbonPage1";
            resources.ApplyResources(this.ribbonPage1, "ribbonPage1");
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.ItemLinks.Add(this.b_ok);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_exit);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            resources.ApplyResources(this.ribbonPageGroup1, "ribbonPageGroup1");
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // t_cod
            // 
            resources.ApplyResources(this.t_cod, "t_cod");
            this.t_cod.MenuManager = this.ribbonControl1;
            this.t_cod.Name = "t_cod";
            // 
            // t_licenza
            // 
            resources.ApplyResources(this.t_licenza, "t_licenza");
            this.t_licenza.MenuManager = this.ribbonControl1;
            this.t_licenza.Name = "t_licenza";
            // 
            // l_licenza
            // 
            resources.ApplyResources(this.l_licenza, "l_licenza");
            this.l_licenza.Name = "l_licenza";
            // 
            // t_mail
            // 
            resources.ApplyResources(this.t_mail, "t_mail");
            this.t_mail.MenuManager = this.ribbonControl1;
            this.t_mail.Name = "t_mail";
            // 
            // l_mail
            // 
            resources.ApplyResources(this.l_mail, "l_mail");
            this.l_mail.Name = "l_mail";
            // 
            // dS_SOLMEREN
            // 
            this.dS_SOLMEREN.DataSetName = "DS_SOLMEREN";
            this.dS_SOLMEREN.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // aK_INSTALLAZIONIBindingSource
            // 
            this.aK_INSTALLAZIONIBindingSource.DataMember = "AK_INSTALLAZIONI";
            this.aK_INSTALLAZIONIBindingSource.DataSource = this.dS_SOLMEREN;
            // 
            // aK_INSTALLAZIONITableAdapter
            // 
            this.aK_INSTALLAZIONITableAdapter.ClearBeforeFill = true;
            // 
            // tableAdapterManager
            // 
            this.tableAdapterManager.AK_INSTALLAZIONITableAdapter = this.aK_INSTALLAZIONITableAdapter;
            this.tableAdapterManager.BackupDataSetBeforeUpdate = false;
            this.tableAdapterManager.UpdateOrder = GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager.UpdateOrderOption.InsertUpdateDelete;
            // 
            // l_scadenza
            // 
            resources.ApplyResources(this.l_scadenza, "l_scadenza");
            this.l_scadenza.Name = "l_scadenza";
            // 
            // d_scad
            // 
            resources.ApplyResources(this.d_scad, "d_scad");
            this.d_scad.MenuManager = this.ribbonControl1;
            this.d_scad.Name = "d_scad";
            this.d_scad.Properties.AllowFocused = false;
            this.d_scad.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("d_scad.Properties.Buttons"))))});
            this.d_scad.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("d_scad.Properties.CalendarTimeProperties.Buttons"))))});
            this.d_scad.Properties.ReadOnly = true;
            // 
            // F_AttivaDORSATO
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.d_scad);
            this.Controls.Add(this.l_scadenza);
            this.Controls.Add(this.t_mail);
            this.Controls.Add(this.l_mail);
            this.Controls.Add(this.t_licenza);
            this.Controls.Add(this.l_licenza);
            this.Controls.Add(this.t_cod);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.ribbonControl1);
            this.Name = "F_AttivaDORSATO";
            this.Ribbon = this.ribbonControl1;
            this.Load += new System.EventHandler(this.F_AttivaDORSATO_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_cod.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_licenza.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_mail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aK_INSTALLAZIONIBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_scad.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_scad.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            }

        }

    }
