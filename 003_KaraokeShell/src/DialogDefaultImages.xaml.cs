/*
 * Edits the three default images of a display template: one for folders, one for entities and one
 * for participants. Init must run before the dialog is used. It builds the template's folder paths
 * from its name and loads template.xml. It then shows each image named there, or an application
 * default when the entry is empty. OK writes each replaced image as a PNG into the template's
 * Images folder and records its file name in the XML. It then saves the XML and asks the
 * application config to merge the template settings.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Xml.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace KaraokeShell
{
	/// <summary>
	/// Interaction logic for DialogDefaultImages.xaml
	/// </summary>
	public partial class DialogDefaultImages : MetroWindow
	{
		public string templateName = String.Empty;
		public string templatePath = String.Empty;
		public string imagesPath   = String.Empty;
		public string configFile   = String.Empty;
		public string folderImage  = String.Empty;
		public string mediaImage   = String.Empty;
		public string participantImage = String.Empty;

		XDocument configXml;
		public DialogDefaultImages()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Always returns true when it returns; errors while loading template.xml are not caught
		/// here.
		/// </summary>
		public bool Init(string _templateName)
		{
			templateName = _templateName;
			// For example, envPath C:\Env and template Blue give C:\Env\Templates\Blue\ and images
			// in C:\Env\Templates\Blue\Images.
			templatePath = Path.Combine(App.config.envPath, @"Templates\{0}\".FormatWith(templateName));
			imagesPath = Path.Combine(templatePath,"Images");
			configFile = Path.Combine(templatePath, "template.xml");
			configXml = XDocument.Load(configFile);

			GetTemplateImage(ref folderImage, ref cntFolderImage, "FolderImage", "DEFAULTFOLDERIMAGE");
			GetTemplateImage(ref mediaImage, ref cntMediaImage, "EntityImage", "DEFAULTENTITYIMAGE");
			GetTemplateImage(ref participantImage, ref cntParticipantImage, "ParticipantImage", "DEFAULTPARTICIPANTMAGE");

			txtTemplateName.Text = templateName;
			return true;
		}

		/// <summary>
		/// Reads the configName element under the Template root. A stored path keeps only its file
		/// name, placed in the template's Images folder. An empty entry falls back to the path that
		/// the application config gives for defaultName. Read errors are logged, and the control
		/// keeps whatever image it had.
		/// </summary>
		void GetTemplateImage(ref string nameHolder, ref ucEntityImage imageControl, string configName, string defaultName)
		{
			try
			{				
				nameHolder = XMLUtils.GetXNodeValue(configXml.Element("Template"), configName, "");
				if(nameHolder.IsEmpty())
				{
					nameHolder = App.config.GetFilePath(defaultName);
				}
				else
				{
					nameHolder = Path.Combine(imagesPath, Path.GetFileName(nameHolder));
				}
				imageControl.SetImage(nameHolder);
			}
			catch(Exception e)
			{
				App.WriteLog("Template image read error : {0}".FormatWith(e.Message));
			}
		}

		/// <summary>
		/// Runs only for a replaced image and saves it as &lt;configName&gt;.png, e.g.
		/// FolderImage.png. The resize and the XML entry follow only when SaveImage reports
		/// success.
		/// </summary>
		void SaveTemplateImage(ref ucEntityImage imageControl, string configName, string defaultName)
		{
			try
			{
				if(imageControl.imageChanged)
				{
					var imageFile = Path.Combine(imagesPath,"{0}.png".FormatWith(configName));
					if(imageControl.SaveImage(imageFile))
					{
						Graphics.ResizeAndSave(imageFile, imageFile, App.config.libraryImageWidth, ImageFormat.Png);
						XMLUtils.SetXNodeValue(configXml.Element("Template"), configName, Path.GetFileName(imageFile));
					}
				}
			}
			catch(Exception e)
			{
				App.WriteLog("Template image read error : {0}".FormatWith(e.Message));
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveTemplateImage(ref cntFolderImage, "FolderImage", "DEFAULTFOLDERIMAGE");
				SaveTemplateImage(ref cntMediaImage, "EntityImage", "DEFAULTENTITYIMAGE");
				SaveTemplateImage(ref cntParticipantImage, "ParticipantImage", "DEFAULTPARTICIPANTMAGE");
				// Each image save catches its own errors, so the XML is still saved if one image
				// fails.
				configXml.Save(configFile);
				App.config.MergeTemplateConfig();
			}
			catch(Exception e1)
			{
				// A failed save or merge leaves the dialog open.
				App.WriteLog("Template image save error : {0}".FormatWith(e1.Message));
				return;
			}
			this.Close();
		}
	}

	/// <summary>
	/// Row model for a name merge list; every property reads and writes through the base class's
	/// Get and Set.
	/// </summary>
	public class NameMergeVM : BindableClass
	{
		public long EntityKey { get { return Get<long>(); } set { Set(value); } }
		public int ListIndex { get { return Get<int>(); } set { Set(value); } }
		public bool IsIncluded { get { return Get<bool>(); } set { Set(value); } }
		public string OriginalName { get { return Get<string>(); } set { Set(value); } }
		public string OriginalArtist { get { return Get<string>(); } set { Set(value); } }
		public string NewSongName { get { return Get<string>(); } set { Set(value); } }
		public bool IsAffected { get { return Get<bool>(); } set { Set(value); } }

		public NameMergeVM()
		{

		}
	}
}
