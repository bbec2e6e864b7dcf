/*
 * Shows a picture that arrives as a scrambled grid of pieces, six pieces per row. Load reads the
 * picture size from the given tree node's data and creates a blank bitmap. A paint restarts the
 * timer, and its first tick downloads each child node's piece and draws it at the grid cell named
 * by its keyword character. The tick then reorders the pieces by that same keyword and redraws
 * them row by row. Every drawing step and Save share the one bitmap, and pieces that fail to load
 * are listed in a drop-down shown once fetching ends.
 */
namespace NotJustBrowsing 
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Net;
	using System.Drawing.Imaging;
	
	public class EPView : System.Windows.Forms.Form
	{
		
		private System.Windows.Forms.Panel PnlEPView;
		private System.Windows.Forms.PictureBox PicBxEPView;
		private System.Net.WebClient webclient;
		private System.Windows.Forms.Panel PnlEPControl;
		private System.Windows.Forms.Timer Tymer;
		private System.Windows.Forms.Button BtnSave;
		/// <summary>
		/// Pieces in grid order, filled by UnScramblePicturePieces: index 0 is the top-left cell,
		/// and index 6 starts the second row.
		/// </summary>
		private System.Collections.ArrayList bmpPicPieces;
		/// <summary>
		/// Pieces in download order, one per child node, with null where a download failed.
		/// </summary>
		private System.Collections.ArrayList encryptedPicPieces;
		private System.Collections.ArrayList node_list;
		/// <summary>
		/// Attempt count for the piece being downloaded; FetchEncryptedPicturePieces resets it to 1
		/// before each piece.
		/// </summary>
		private short try_counter=0;
		/// <summary>
		/// Size of one grid cell, derived in EPView_Load as the picture size divided by 6.
		/// </summary>
		private short p_height=0;
		private short p_width=0;
		private short pic_height=0;
		private short pic_width=0;
		private TreeNode image_tnd=null;
		private string key_word=null;
		private System.Drawing.Graphics grafiks=null;
		private System.Drawing.Bitmap bitmap=null;
		private System.Windows.Forms.SaveFileDialog SaveFileDialog;
		private System.Windows.Forms.ComboBox CmBxNotLoaded;
		private System.Windows.Forms.Panel PnlStatus;
		private bool picture_fetched=false;
		private string title=null;
		private ImageList ILSkin=null;
		private short skin_indx=0;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The node's Tag must be a NodeData with the picture size, and each child node's Tag a
		/// NodeData with one piece URL. The keyword needs at least one character per child node,
		/// because piece n is placed by character n.
		/// </summary>
		public EPView(ImageList img_lst,TreeNode tnd,string keyword)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			image_tnd=tnd;
			key_word=keyword;
			skin_indx=0;
			ILSkin=img_lst;
		}

		public EPView()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			skin_indx=0;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EPView));
			this.PnlEPView = new System.Windows.Forms.Panel();
			this.PicBxEPView = new System.Windows.Forms.PictureBox();
			this.PnlEPControl = new System.Windows.Forms.Panel();
			this.PnlStatus = new System.Windows.Forms.Panel();
			this.CmBxNotLoaded = new System.Windows.Forms.ComboBox();
			this.BtnSave = new System.Windows.Forms.Button();
			this.Tymer = new System.Windows.Forms.Timer(this.components);
			this.SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.PnlEPView.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.PicBxEPView)).BeginInit();
			this.PnlEPControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// PnlEPView
			// 
			this.PnlEPView.AutoScroll = true;
			this.PnlEPView.BackColor = System.Drawing.SystemColors.Control;
			this.PnlEPView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.PnlEPView.Controls.Add(this.PicBxEPView);
			this.PnlEPView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlEPView.Location = new System.Drawing.Point(0, 0);
			this.PnlEPView.Name = "PnlEPView";
			this.PnlEPView.Size = new System.Drawing.Size(616, 302);
			this.PnlEPView.TabIndex = 1;
			// 
			// PicBxEPView
			// 
			this.PicBxEPView.BackColor = System.Drawing.SystemColors.Control;
			this.PicBxEPView.Location = new System.Drawing.Point(40, 36);
			this.PicBxEPView.Name = "PicBxEPView";
			this.PicBxEPView.Size = new System.Drawing.Size(528, 248);
			this.PicBxEPView.TabIndex = 0;
			this.PicBxEPView.TabStop = false;
			// 
			// PnlEPControl
			// 
			this.PnlEPControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.PnlEPControl.Controls.Add(this.PnlStatus);
			this.PnlEPControl.Controls.Add(this.CmBxNotLoaded);
			this.PnlEPControl.Controls.Add(this.BtnSave);
			this.PnlEPControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PnlEPControl.Location = new System.Drawing.Point(0, 302);
			this.PnlEPControl.Name = "PnlEPControl";
			this.PnlEPControl.Size = new System.Drawing.Size(616, 36);
			this.PnlEPControl.TabIndex = 2;
			// 
			// PnlStatus
			// 
			this.PnlStatus.BackColor = System.Drawing.Color.White;
			this.PnlStatus.Location = new System.Drawing.Point(300, 16);
			this.PnlStatus.Name = "PnlStatus";
			this.PnlStatus.Size = new System.Drawing.Size(8, 8);
			this.PnlStatus.TabIndex = 3;
			// 
			// CmBxNotLoaded
			// 
			this.CmBxNotLoaded.Location = new System.Drawing.Point(88, 8);
			this.CmBxNotLoaded.Name = "CmBxNotLoaded";
			this.CmBxNotLoaded.Size = new System.Drawing.Size(188, 21);
			this.CmBxNotLoaded.TabIndex = 2;
			this.CmBxNotLoaded.Visible = false;
			// 
			// BtnSave
			// 
			this.BtnSave.BackColor = System.Drawing.Color.Transparent;
			this.BtnSave.Image = ((System.Drawing.Image)(resources.GetObject("BtnSave.Image")));
			this.BtnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.BtnSave.Location = new System.Drawing.Point(8, 8);
			this.BtnSave.Name = "BtnSave";
			this.BtnSave.Size = new System.Drawing.Size(56, 20);
			this.BtnSave.TabIndex = 1;
			this.BtnSave.Text = "Save";
			this.BtnSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.BtnSave.UseVisualStyleBackColor = false;
			this.BtnSave.Click += new System.EventHandler(this.BtnSave_Click);
			// 
			// Tymer
			// 
			this.Tymer.Tick += new System.EventHandler(this.Tymer_Tick);
			// 
			// SaveFileDialog
			// 
			this.SaveFileDialog.Filter = "JPG|*.jpg|GIF|*.gif|PNG|*.png|TIFF|*.tiff|WMF|*.wmf|ICON|*.ico|BMP|*.bmp";
			this.SaveFileDialog.Title = "Save Image";
			// 
			// EPView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(616, 338);
			this.Controls.Add(this.PnlEPView);
			this.Controls.Add(this.PnlEPControl);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "EPView";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Encrypted Picture Viewer";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.EPView_Paint);
			this.PnlEPView.Paint += new System.Windows.Forms.PaintEventHandler(this.EPView_Paint);
			this.Resize += new System.EventHandler(this.EPView_Resized);
			this.Load += new System.EventHandler(this.EPView_Load);
			this.PnlEPView.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.PicBxEPView)).EndInit();
			this.PnlEPControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Downloads piece indx and shows its URL in the title bar while it loads. It returns null
		/// when all attempts fail or the body cannot be read as an image.
		/// </summary>
		private Image GetImagePiece(int indx)
		{
			Image img=null;
			string img_url=(node_list[indx] as NodeData).GetLocationUrl();
			this.Text=title+" - "+img_url;
			try
			{
				webclient.Headers[System.Net.HttpRequestHeader.UserAgent]="epm/1.0 NotJustBrowsing/1.0.10";
				// An image read from a stream needs that stream as long as it lives, so the piece is
				// copied into a bitmap of its own before the stream is closed.
				using(System.IO.Stream API_stream=webclient.OpenRead(img_url))
				using(Image piece=Image.FromStream(API_stream))
					img=new Bitmap(piece);


			} 
			catch(WebException)
			{
				// Only a WebException is retried.
				try_counter++;
				// Starting from 1, failures raise the counter to 2 and then 3, which retries, and
				// a third failure makes it 4, which stops. This allows at most three attempts per
				// piece.
				if(try_counter < 4)
					img=GetImagePiece(indx);
				
			}
			catch(ArgumentException)
			{
				// A body that is no picture leaves the piece null, so it is listed as not loaded.
			}
			return img;
		}
		
		/// <summary>
		/// Runs once all pieces are fetched: it hides the status dot, restores the title and
		/// reveals the failure list if anything failed.
		/// </summary>
		private void AdjustControls()
		{
			this.PnlStatus.Visible=false;
			this.Text=title;
			int count=this.CmBxNotLoaded.Items.Count;
			if(count > 0)
			{
				int i;
				int max_len=188;
				for(i=0;i < count;i++)
				{
					int ln=TextRenderer.MeasureText(this.CmBxNotLoaded.Items[i] as string,this.CmBxNotLoaded.Font).Width;
					if(ln > max_len)
						max_len=ln;
				}
				// Uses the pixel width of the longest failed URL, never less than 188.
				this.CmBxNotLoaded.DropDownWidth=max_len;
				this.CmBxNotLoaded.Visible=true;
			}
		}

		/// <summary>
		/// Copies the child nodes' data in tree order, then downloads, stores and draws each piece
		/// in turn. The stored index matches the keyword index used later to unscramble.
		/// </summary>
		private void FetchEncryptedPicturePieces()
		{
			int i;
			System.Collections.IEnumerator pdf_dt=image_tnd.Nodes.GetEnumerator();
			while(pdf_dt.MoveNext()) 
			{
				NodeData nd=(pdf_dt.Current as TreeNode).Tag as NodeData;
				(this.node_list as IList).Add(nd);
				
			}
			for(i=0;i < node_list.Count;i++)
			{
				try_counter=1;
				Image img=GetImagePiece(i);
				(encryptedPicPieces as IList).Insert(i,img);
				DrawEncryptedPiece(i,img);
				MoveIndicatorPanal(i,img);
			}
			AdjustControls();
		}

		private void DrawEncryptedPiece(int indx,Image img)
		{
			// The character code minus 55 is the target cell. For example, code 63 gives cell 8,
			// which is row 1, column 2, drawn at (2*p_width, p_height).
			int i=Convert.ToInt16(key_word[indx])-55;
			this.PicBxEPView.Image=this.bitmap;
			grafiks=Graphics.FromImage(bitmap);
			if(img != null)
			{
				int j=i/6;
				Point p=new Point(p_width*(i-(j*6)),p_height*j);
				grafiks.DrawImage(img,p);				
				this.PicBxEPView.Refresh();
			}
			grafiks.Dispose();
		}

		/// <summary>
		/// Colours the status dot green, or red for a failed piece while adding its URL to the
		/// failure list, and steps the dot sideways.
		/// </summary>
		private void MoveIndicatorPanal(int indx,Image img)
		{
			Color c1=Color.Green;
			this.PnlStatus.BackColor=c1;
			if(img == null)
			{
				string url=(node_list[indx] as NodeData).GetLocationUrl();
				Color c=Color.Red;
				this.PnlStatus.BackColor=c;
				this.CmBxNotLoaded.Items.Add(url);
			}
			// This reduces to 300 + 10 * (indx % 6). For example, indx 7 gives (24+7)*10 = 310, so
			// the dot cycles through six spots per row.
			int ps_x=((5-(indx/6))*6+indx)*10;
			this.PnlStatus.Left=ps_x;
			this.PnlStatus.Refresh();
		}

		/// <summary>
		/// Draws the reordered pieces, leaving blank cells for null pieces, with cell i at the same
		/// spot DrawEncryptedPiece computes.
		/// </summary>
		private void DrawArrangedPieces()
		{
			this.PicBxEPView.Image=this.bitmap;
			grafiks=Graphics.FromImage(bitmap);
			for(int i=0;i < node_list.Count;i++)
			{
				Image img=bmpPicPieces[i] as Image;
				if(img != null)
				{
					int j=i/6;
					Point p=new Point(p_width*(i-(j*6)),p_height*j);
					grafiks.DrawImage(img,p);
				}
			}
			grafiks.Dispose();
		}

		/// <summary>
		/// For each cell i it appends the first downloaded piece whose keyword character maps to i,
		/// so duplicate mappings keep the earliest. The list index equals the cell only when every
		/// cell from 0 up appears in the keyword. It appends rather than replaces, so it runs once
		/// per window through picture_fetched.
		/// </summary>
		private void UnScramblePicturePieces()
		{
			for(int i=0; i < key_word.Length; i++)
			{
				for(int j=0; j < key_word.Length; j++)
				{
					int indx=Convert.ToInt16(key_word[j]);
					int l=indx-55;
					if(l==i)
					{
						bmpPicPieces.Add(encryptedPicPieces[j]); // getting of coded picture piece
						break;
					}
				}
			}
		}

		private void EPView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Restarting on every paint delays the tick until painting settles, so the window is
			// shown before the blocking download starts. The docked panels cover the form, so the
			// picture panel's paint comes here too.
			Tymer.Stop();
			Tymer.Start();
		}

		/// <summary>
		/// Background images come in pairs three apart: the view panel uses skin_indx and the
		/// control panel skin_indx+3. SetSkin only has an effect if called before Load.
		/// </summary>
		private void ImplementSkin()
		{
			this.PnlEPView.BackgroundImage=ILSkin.Images[skin_indx];
			this.PnlEPControl.BackgroundImage=ILSkin.Images[skin_indx+3];
		}

		private void EPView_Load(object sender, System.EventArgs e)
		{
			this.ImplementSkin();
			this.webclient=new System.Net.WebClient();
			this.node_list=new ArrayList();
			encryptedPicPieces=new ArrayList();
			bmpPicPieces=new ArrayList();
			picture_fetched=false;
			title=this.Text;
			NodeData nd=image_tnd.Tag as NodeData;
			short ph=nd.GetHeight();
			this.pic_height=ph;
			short pw=nd.GetWidth();
			this.pic_width=pw;
			// Integer division: a height of 604 gives 100-pixel cells, so the bottom 4 rows of the
			// bitmap are never drawn.
			p_height=(short)(ph/6);
			p_width=(short)(pw/6);
			this.PicBxEPView.Height=(short)ph;
			this.PicBxEPView.Width=(short)pic_width;
			bitmap=new Bitmap((short)pic_width,(short)pic_height);
		}
			
		private void EPView_Resized(object sender, System.EventArgs e)
		{
			// Centres the picture box when the panel is larger, otherwise pins it to the edge so
			// scrolling starts at the picture's origin.
			if(this.PnlEPView.Height < this.PicBxEPView.Height)
				PicBxEPView.Top=0;
			else
				this.PicBxEPView.Top=(this.PnlEPView.Height-this.PicBxEPView.Height)/2;
			if(this.PnlEPView.Width < this.PicBxEPView.Width)
				PicBxEPView.Left=0;
			else
				this.PicBxEPView.Left=(this.PnlEPView.Width-this.PicBxEPView.Width)/2;
			// Under Mono, Resize comes before Load, when there is no picture to draw yet.
			if(bitmap != null)
				BtnPicView_Click(null,null);
		}
		
		private void BtnPicView_Click(object sender, System.EventArgs e)
		{
			DrawArrangedPieces();
		}

		private void AdjustWindowSize()
		{
			Screen cs=Screen.PrimaryScreen;
			
			// Only grows the window, to the picture size. It caps the size at the screen size
			// minus 10 and moves the window to that screen edge.
			if(this.Height < pic_height)
			{
				if(pic_height < cs.Bounds.Height)
					this.Height=pic_height;
				else
				{
					this.Height=cs.Bounds.Height-10;
					this.Top=0;
				}
			}
			if(this.Width < pic_width)
			{
				if(pic_width < cs.Bounds.Width)
					this.Width=pic_width;
				else
				{
					this.Width=cs.Bounds.Width-10;
					this.Left=0;
				}
			}
		}

		private void Tymer_Tick(object sender, System.EventArgs e)
		{
			// Stopping makes each burst of paints give one tick. Later ticks skip the download and
			// only redraw.
			Tymer.Stop();
			if(!picture_fetched)
			{
				this.AdjustWindowSize();
				this.FetchEncryptedPicturePieces();
				this.UnScramblePicturePieces();
				picture_fetched=true;
			}
			BtnPicView_Click(null,null);
		}

		private void BtnSave_Click(object sender, System.EventArgs e)
		{
			if(this.SaveFileDialog.ShowDialog()==DialogResult.OK)
			{
				// Placeholder format kept only if the filter index matches no case below.
				ImageFormat img_frmt=new ImageFormat(System.Guid.NewGuid());
				// FilterIndex is 1-based, so subtracting 1 maps the filter entries in order to
				// cases 0 through 6.
				switch(this.SaveFileDialog.FilterIndex-1)
				{
					case 0: 
					img_frmt=ImageFormat.Jpeg;
					break;
					case 1: 
					img_frmt=ImageFormat.Gif;
					break;
					case 2: 
					img_frmt=ImageFormat.Png;
						break;
					case 3: 
					img_frmt=ImageFormat.Tiff;
						break;
					case 4: 
					img_frmt=ImageFormat.Wmf;
						break;
					case 5: 
					img_frmt=ImageFormat.Icon;
						break;
					case 6: 
					img_frmt=ImageFormat.Bmp;
						break;
				}
				this.bitmap.Save(this.SaveFileDialog.FileName,img_frmt);
			}
		}

		public void SetSkin(short indx)
		{
			skin_indx=indx;
		}
	}
}
