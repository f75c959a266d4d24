using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;
using System.Data;



namespace SyvaZa.WarehouseInsight.Portable
{

	/// <summary>
	/// Represents the menu structure in WMS, parsed from an XML document returned by NAV code.
	/// </summary>
	public class WFMenu
	{

		/// <summary>
		/// Gets or sets the list of menus that are assigned shortcut keys.
		/// </summary>
		/// <value>The menu shortcuts.</value>
		public Dictionary<string, MenuOption> MenuShortcuts { get; set; }

		/// <summary>
		/// Gets or sets the list of menu options.
		/// </summary>
		/// <value>The menus.</value>
		public ObservableCollection<MenuOption> Menus { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SyvaZa.WarehouseInsight.Portable.WFMenu"/> class.
		/// </summary>
		public WFMenu()
		{
			// Shortcut keys are stored trimmed, upper-cased and without spaces, and lookups ignore
			// case.
			MenuShortcuts = new Dictionary<string, MenuOption>(StringComparer.InvariantCultureIgnoreCase);
			Menus = new ObservableCollection<MenuOption>();
		}
	}
	
	/// <summary>
	/// Class for managing retrieval and parsing of the NAV workflow menu XML.
	/// 
	/// </summary>
	public class MenuManager
	{
		private static MenuManager _instance;
		private Dictionary<string, WFMenu> Menus;

		readonly string _offlineFileName = "offlinemenus.xml";


		private MenuManager()
		{
			Menus = new Dictionary<string, WFMenu>(StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Gets the instance of the MenuManager.
		/// </summary>
		/// <value>The instance.</value>
		public static MenuManager Instance
		{
			// Lazy creation with no locking; it assumes access from one thread.
			get
			{
				if (_instance == null)
				{
					_instance = new MenuManager();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Clears the local menu list, causing menus to be retrieved from NAV the next time they're requested.
		/// 
		/// </summary>
		public void ClearMenus()
		{
			Menus.Clear();
		}

		/// <summary>
		/// Gets the specified workflow menu, retrieving the XML from the server if we don't have it locally.
		/// 
		/// </summary>
		/// <returns>The menu for the workflow.</returns>
		/// <param name="workflowname">Workflowname.</param>
		/// <param name="imageManager">Image manager.</param>
		public async Task<WFMenu> GetMenu(string workflowname, IImageManagement imageManager)
		{
			// Lower-casing keeps the cache key consistent and the name sent to the server uniform,
			// even though the dictionary already ignores case.
			workflowname = workflowname.ToLower();
			if (!Menus.ContainsKey(workflowname))
			{
				string result = await GetMenuXML(workflowname);
				// The menu is cached only after a successful fetch and parse; if either throws,
				// nothing is stored and the next call tries again.
				Menus[workflowname] = ParseMenuXML(imageManager, result);
				
			}

			return Menus[workflowname];
		}

		/// <summary>
		/// Get the XML text for a specific workflow menu from the NAV server.
		/// /// </summary>
		/// <returns>The menu XML.</returns>
		/// <param name="workflowname">Workflowname.</param>
		private async Task<string> GetMenuXML(string workflowname)
		{
			// The workflow name goes to the server in lower case, since GetMenu lower-cases it
			// before calling here.
			Dictionary<string, object> namedParameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase) {
				 { "form_id", 24 },
				 { "workflow", workflowname }, };

			Int32 iReportId = 80000;
			string resultText = await NAVConnectionManagement.Instance.GetResponseFromNAV(iReportId, namedParameters);
			CommonFunctions.CheckError(resultText);

			return resultText;

		}

		/// <summary>
		/// Parses the menu XML into a menu data structure.
		/// </summary>
		/// <returns>The menu XML.</returns>
		/// <param name="xml">Xml.</param>
		private WFMenu ParseMenuXML(IImageManagement imageManager, string result)
		{
			WFMenu menu = new WFMenu();
			Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
			DataTable dt = DataUtils.ParseDataSet(result, "menu", ref columns);
			Int32 iMenuCt = 0;
			foreach (DataRow dr in dt.Rows)
			{
				iMenuCt++;
				MenuOption option = new MenuOption(imageManager, dr, false);
				menu.Menus.Add(option);
				// Only options with a non-blank shortcut are indexed. When two options share a
				// normalized shortcut, the later row wins.
				if (option.Shortcut.Trim() != "")
					menu.MenuShortcuts[option.Shortcut.Trim().ToUpper().Replace(" ", "")] = option;

				// The create option's server caption is replaced by the translated text.
				if (option.StandardAction == Enums.StandardMenuAction.LicensePlateCreate)
					option.Caption = TranslationManager.Instance.GetTranslation("mi_lp_start");

			}


			return menu;
		}


		/// <summary>
		/// Saves the given menu list to Local Storage
		/// </summary>
		/// <returns>The menus to file.</returns>
		/// <param name="fileManagement">File management.</param>
		/// <param name="menus">Menus.</param>
		/// <param name="formname">Formname.</param>
		public async Task SaveMenusToFile(IFileManagement fileManagement, List<MenuOption> menus, string formname)
		{

			XDocument doc = null;

			try
			{
				// A missing or empty file both start from an empty MENUS root, so the first save
				// creates the file.
				string loadResponse = await fileManagement.LoadTextFromFile(_offlineFileName);
				if (string.IsNullOrEmpty(loadResponse))
				{
					doc = XDocument.Parse("<MENUS></MENUS>");
				}
				else
					doc = XDocument.Parse(loadResponse);

			}
			catch (System.IO.FileNotFoundException ex)
			{
				doc = XDocument.Parse("<MENUS></MENUS>");
			}

			// If the file holds XML without a MENUS element, root is null and the next line
			// throws.
			XElement root = doc.Descendants("MENUS").FirstOrDefault();

			// The file keeps menus per configuration and then per form, so several server
			// configurations can share one offline file.
			XElement configElement = root.Elements().Where(el => el.Name.LocalName == "CONFIG" && (string)el.Attribute("name") == ConfigManager.Instance.ConfigID).FirstOrDefault();
			if (configElement == null)
			{
				configElement = new XElement("CONFIG", new XAttribute("name", ConfigManager.Instance.ConfigID));
				root.Add(configElement);
			}



			XElement formElement = configElement.Elements().Where(el => el.Name.LocalName == "FORM" && (string)el.Attribute("name") == formname).FirstOrDefault();
			if (formElement != null)
			{
				// Any existing copy of the form is removed and rebuilt, so saving replaces the
				// form's menus rather than appending.
				formElement.Remove();

			}
			formElement = new XElement("FORM", new XAttribute("name", formname));

			foreach (MenuOption menu in menus)
			{
				XElement menuElement = SerializeMenu(menu);
				formElement.Add(menuElement);
			}

			configElement.Add(formElement);

			// The file is written as a whole, including menus for other configurations and forms.
			fileManagement.SaveTextToFile(_offlineFileName, doc.ToString());
		}

		/// <summary>
		/// Loads the menus from  file.
		/// </summary>
		/// <returns>The menus from file.</returns>
		/// <param name="fileManagement">File management.</param>
		/// <param name="formname">Formname.</param>
		public async Task<List<MenuOption>> LoadMenusFromFile(IImageManagement imageManager, IFileManagement fileManagement, string formname)
		{
			List<MenuOption> menus = new List<MenuOption>();

			XDocument doc = null;
			try
			{
				string loadResponse = await fileManagement.LoadTextFromFile(_offlineFileName);
				if (string.IsNullOrEmpty(loadResponse))
				{
					doc = XDocument.Parse("<MENUS></MENUS>");
				}
				else
					doc = XDocument.Parse(loadResponse);

			}
			catch (System.IO.FileNotFoundException ex)
			{
				doc = XDocument.Parse("<MENUS></MENUS>");
			}

			// Unlike the save path, this searches all descendants, so a CONFIG element is found at
			// any depth.
			XElement configElement = doc.Descendants().Where(el => el.Name.LocalName == "CONFIG" && (string)el.Attribute("name") == ConfigManager.Instance.ConfigID).FirstOrDefault();
			if (configElement != null)
			{
				XElement formElement = configElement.Elements().Where(el => el.Name.LocalName == "FORM" && (string)el.Attribute("name") == formname).FirstOrDefault();
				// A missing form leaves this null, and the method returns an empty list.
				var formElements = formElement?.Descendants().Where(el => el.Name.LocalName == "MENU");
				if (formElements != null)
				{
					foreach (var formElement1 in formElements)
					{
						MenuOption menu = NormalizeMenu(imageManager, formElement1);
						menus.Add(menu);
					}
				}
			}

			return menus;
		}

		/// <summary>
		/// Serializes the menu.
		/// </summary>
		/// <returns>The menu.</returns>
		/// <param name="menu">Menu.</param>
		public XElement SerializeMenu(MenuOption menu)
		{
			XElement node = new XElement("MENU");

			XmlTools.SetAttributeValue(node, "formid", menu.FormID);
			XmlTools.SetAttributeValue(node, "caption", menu.Caption);
			XmlTools.SetAttributeValue(node, "custom1", menu.Custom1);
			// The action is stored as its integer value; NormalizeMenu casts it back, so enum
			// values must not be renumbered.
			XmlTools.SetAttributeValue(node, "stdaction", ((int)menu.StandardAction).ToString());
			XmlTools.SetAttributeValue(node, "icon", menu.IconName);

			return node;
		}

		/// <summary>
		/// Normalizes the menu.
		/// </summary>
		/// <returns>The menu.</returns>
		/// <param name="imageManager">Image manager.</param>
		/// <param name="nodeMenu">Node menu.</param>
		public MenuOption NormalizeMenu(IImageManagement imageManager, XElement nodeMenu)
		{
			// Every attribute written by SerializeMenu must be present; a missing one makes .Value
			// throw a NullReferenceException.
			MenuOption m = new MenuOption(nodeMenu.Attribute("caption").Value);
			m.FormID = nodeMenu.Attribute("formid").Value;
			m.Custom1 = nodeMenu.Attribute("custom1").Value;
			m.StandardAction = (StandardMenuAction)CommonFunctions.GetInt(nodeMenu.Attribute("stdaction").Value);
			m.IconName = nodeMenu.Attribute("icon").Value;
			m.IconSource = imageManager.GetMenuIconFromName("scratch.png"); //scratch.png is a placeholder.  the icon bound during the bind step
			return m;
		}
	}

}
