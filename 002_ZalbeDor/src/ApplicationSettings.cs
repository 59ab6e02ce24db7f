/*
 * Holds application-wide preferences: grid snapping and spacing, heading and body fonts and
 * colors, toolbar and docking layout, backup interval, save prompt, tutorial flag and a collection
 * of saved custom widgets. The whole object is persisted as one binary-serialized file in the
 * user's local application data folder. Load reads that file through BaseModel.LoadStream and
 * falls back to a freshly constructed instance on any failure, while Save writes the object with a
 * BinaryFormatter. Defaults come from Initialize, which the constructor and Reset share. The
 * custom widget collection is watched for child changes, and that watch is set up again after
 * deserialization because constructors do not run then.
 */
using ZalbeDor.Widget;
using IxteTor;
using IxteTor.Change;
using IxteTor.Serialize;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZalbeDor
{
  [Serializable]
  public class ApplicationSettings : BaseModel, IDeserializationCallback
  {
    private const float gridSizeDefault = 4f;
    private const int autoBackupDefault = 10;
    private bool snapToGrid;
    /// <summary>
    /// Width and height both carry the same old name, gridSize.
    /// </summary>
    [DeserializationOldName("gridSize")]
    private float gridWidth;
    [DeserializationOldName("gridSize")]
    private float gridHeight;
    private Font mainTitleFont;
    private Color mainTitleColor;
    private Font groupFont;
    private Color groupColor;
    private Font documentTitleFont;
    private Color documentTitleColor;
    private Font subheading1Font;
    private Color subheading1Color;
    private Font tableHeadingFont;
    private Color tableHeadingColor;
    private Font normalFont;
    private Color normalColor;
    /// <summary>
    /// Opaque saved layout for the docking manager; Initialize sets it to null, so Reset discards
    /// any stored layout.
    /// </summary>
    private byte[] dockingManagerConfiguration;
    private bool isToolbarVisible;
    /// <summary>
    /// Each element is read back as a WidgetModelCollection by FindCustomWidgetWithName, whose
    /// foreach cast throws on any other element type.
    /// </summary>
    private BaseModelCollection customWidgets;
    private bool askToSaveChanges;
    /// <summary>
    /// The default given here, and the 10 given for autoBackUp, match what Initialize assigns.
    /// </summary>
    [DeserializationDefaultValue(true)]
    private bool automaticallyLoadTutorial;
    [DeserializationDefaultValue(10)]
    private int autoBackUp;

    public ApplicationSettings()
      : base("ApplictionSettings")
    {
      using (new IgnoringChangeManager(IxteTor.Change.ChangeHistory.Instance))
      {
        // The collection must exist before AddAllWatches, which hands it to WatchChildModelChange.
        this.customWidgets = new BaseModelCollection();
        // Set here rather than in Initialize, so Reset leaves this choice and the custom widgets
        // unchanged.
        this.askToSaveChanges = true;
        this.AddAllWatches();
        this.Initialize();
      }
    }

    /// <summary>
    /// Writes the defaults straight into the fields, bypassing the property setters and their
    /// UpdateValue calls. Heading sizes step down by 2 from 18: main title 18 bold and underlined,
    /// group 16 bold and underlined, document title 16 bold, subheading 14 bold, table heading 12
    /// bold, all Arial in green. Normal text is Times New Roman 10 in black.
    /// </summary>
    private void Initialize()
    {
      this.snapToGrid = true;
      this.gridWidth = 4f;
      this.gridHeight = 4f;
      Color color = Color.Green;
      string name = "Arial";
      FontStyle fontStyle = FontStyle.Bold;
      int emSize = 18;
      this.mainTitleFont = new Font(name, (float) emSize, fontStyle | FontStyle.Underline);
      this.mainTitleColor = color;
      int num1 = emSize - 2;
      this.groupFont = new Font(name, (float) num1, fontStyle | FontStyle.Underline);
      this.groupColor = color;
      this.documentTitleFont = new Font(name, (float) num1, fontStyle);
      this.documentTitleColor = color;
      int num2 = num1 - 2;
      this.subheading1Font = new Font(name, (float) num2, fontStyle);
      this.subheading1Color = color;
      int num3 = num2 - 2;
      this.tableHeadingFont = new Font(name, (float) num3, fontStyle);
      this.tableHeadingColor = color;
      this.normalFont = new Font("Times New Roman", 10f);
      this.normalColor = Color.Black;
      // Null means no saved docking layout.
      this.dockingManagerConfiguration = (byte[]) null;
      this.isToolbarVisible = true;
      this.autoBackUp = 10;
      this.automaticallyLoadTutorial = true;
    }

    /// <summary>
    /// Runs the base upgrade first, then passes the upgrade on to the custom widget collection.
    /// </summary>
    internal override void Upgrade()
    {
      base.Upgrade();
      this.customWidgets.Upgrade();
    }

    /// <summary>
    /// Restores the defaults inside one change transaction. Because Initialize assigns the fields
    /// directly, FireModelChange is raised once afterwards so that listeners learn of the new
    /// values.
    /// </summary>
    public void Reset()
    {
      using (new ChangeTransactionManager(IxteTor.Change.ChangeHistory.Instance))
      {
        this.Initialize();
        this.FireModelChange();
      }
    }

    /// <summary>
    /// Browsable(false) keeps the inherited name off a PropertyGrid; get and set just forward to
    /// the base.
    /// </summary>
    [Browsable(false)]
    public override string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        base.Name = value;
      }
    }

    [Description("Indicates whether all controls need to be aligned with the grid.")]
    [Category("Grid")]
    public bool SnapToGrid
    {
      get
      {
        return this.snapToGrid;
      }
      set
      {
        this.UpdateValue("SnapToGrid", ref this.snapToGrid, value);
      }
    }

    [Category("Grid")]
    [Description("The width of the grid points.")]
    public float GridWidth
    {
      get
      {
        return this.gridWidth;
      }
      set
      {
        this.UpdateValue("GridWidth", ref this.gridWidth, value);
      }
    }

    [Category("Grid")]
    [Description("The height of the grid points.")]
    public float GridHeight
    {
      get
      {
        return this.gridHeight;
      }
      set
      {
        this.UpdateValue("GridHeight", ref this.gridHeight, value);
      }
    }

    [Description("Indicates whether a prompt to save the changes is required when closing the file.")]
    public bool AskToSaveChanges
    {
      get
      {
        return this.askToSaveChanges;
      }
      set
      {
        this.UpdateValue("AskToSaveChanges", ref this.askToSaveChanges, value);
      }
    }

    [Description("The AutoBackUp interval. This interval is in minutes. The backup would be taken at regular intervals specified in the AutoBackUp.")]
    public int AutoBackUp
    {
      get
      {
        return this.autoBackUp;
      }
      set
      {
        // Unlike most setters here, this one and AutomaticallyLoadTutorial's call the UpdateValue
        // overload that takes no property name string.
        this.UpdateValue(ref this.autoBackUp, value);
      }
    }

    [Description("Indicates whether the tutorial needs to be loaded when launching the application.")]
    public bool AutomaticallyLoadTutorial
    {
      get
      {
        return this.automaticallyLoadTutorial;
      }
      set
      {
        this.UpdateValue(ref this.automaticallyLoadTutorial, value);
      }
    }

    /// <summary>
    /// There is no setter, so the instance watched by AddAllWatches is never replaced from outside.
    /// </summary>
    [Browsable(false)]
    public BaseModelCollection CustomWidgets
    {
      get
      {
        return this.customWidgets;
      }
    }

    [Browsable(false)]
    public bool IsToolbarVisible
    {
      get
      {
        return this.isToolbarVisible;
      }
      set
      {
        this.UpdateValue("IsToolbarVisible", ref this.isToolbarVisible, value);
      }
    }

    [Browsable(false)]
    public byte[] DockingManagerConfiguration
    {
      get
      {
        return this.dockingManagerConfiguration;
      }
      set
      {
        this.UpdateValue("DockingManagerConfiguration", ref this.dockingManagerConfiguration, value);
      }
    }

    /// <summary>
    /// Category and Description group these text settings under Text in a PropertyGrid and supply
    /// its help text.
    /// </summary>
    [Description("The font, size, and style of the main title. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    [Category("Text")]
    public Font MainTitleFont
    {
      get
      {
        return this.mainTitleFont;
      }
      set
      {
        this.UpdateValue("MainTitleFont", ref this.mainTitleFont, value);
      }
    }

    [Category("Text")]
    [Description("The font, size, and style of the section titles. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    public Font GroupFont
    {
      get
      {
        return this.groupFont;
      }
      set
      {
        this.UpdateValue("GroupFont", ref this.groupFont, value);
      }
    }

    [Description("The font, size, and style of the screen titles. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    [Category("Text")]
    public Font DocumentTitleFont
    {
      get
      {
        return this.documentTitleFont;
      }
      set
      {
        this.UpdateValue("DocumentTitleFont", ref this.documentTitleFont, value);
      }
    }

    [Description("The font, size, and style of the sub headings. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    [Category("Text")]
    public Font Subheading1Font
    {
      get
      {
        return this.subheading1Font;
      }
      set
      {
        this.UpdateValue("Subheading1Font", ref this.subheading1Font, value);
      }
    }

    [Category("Text")]
    [Description("The font, size, and style of the table headings. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    public Font TableHeadingFont
    {
      get
      {
        return this.tableHeadingFont;
      }
      set
      {
        this.UpdateValue("TableHeadingFont", ref this.tableHeadingFont, value);
      }
    }

    [Category("Text")]
    [Description("The font, size, and style of the  normal text. Click on + to access individual values, or click on ... for editor, or type valid values.")]
    public Font NormalFont
    {
      get
      {
        return this.normalFont;
      }
      set
      {
        this.UpdateValue("NormalFont", ref this.normalFont, value);
      }
    }

    [Category("Text")]
    [Description("The color of the main title. Click on arrow to select color, or type valid color name.")]
    public Color MainTitleColor
    {
      get
      {
        return this.mainTitleColor;
      }
      set
      {
        this.UpdateValue("MainTitleColor", ref this.mainTitleColor, value);
      }
    }

    [Description("The color of the section titles. Click on arrow to select color, or type valid color name.")]
    [Category("Text")]
    public Color GroupColor
    {
      get
      {
        return this.groupColor;
      }
      set
      {
        this.UpdateValue("GroupColor", ref this.groupColor, value);
      }
    }

    [Category("Text")]
    [Description("The color of the screen titles. Click on arrow to select color, or type valid color name.")]
    public Color DocumentTitleColor
    {
      get
      {
        return this.documentTitleColor;
      }
      set
      {
        this.UpdateValue("DocumentTitleColor", ref this.documentTitleColor, value);
      }
    }

    [Description("The color of the sub headings. Click on arrow to select color, or type valid color name.")]
    [Category("Text")]
    public Color Subheading1Color
    {
      get
      {
        return this.subheading1Color;
      }
      set
      {
        this.UpdateValue("Subheading1Color", ref this.subheading1Color, value);
      }
    }

    [Description("The color of the table headings. Click on arrow to select color, or type valid color name.")]
    [Category("Text")]
    public Color TableHeadingColor
    {
      get
      {
        return this.tableHeadingColor;
      }
      set
      {
        this.UpdateValue("TableHeadingColor", ref this.tableHeadingColor, value);
      }
    }

    [Description("The color of the  normal text. Click on arrow to select color, or type valid color name.")]
    [Category("Text")]
    public Color NormalColor
    {
      get
      {
        return this.normalColor;
      }
      set
      {
        this.UpdateValue("NormalColor", ref this.normalColor, value);
      }
    }

    /// <summary>
    /// Reads the settings file and casts the result to ApplicationSettings. Because the cast sits
    /// inside the try, any exception yields a new instance with Initialize's defaults. That covers
    /// a missing file, unreadable data, or a stream holding another type. The error goes only to
    /// Trace.
    /// </summary>
    public static ApplicationSettings Load()
    {
      ApplicationSettings applicationSettings = (ApplicationSettings) null;
      try
      {
        string settingsFilePath = ApplicationSettings.GetSettingsFilePath();
        // FileMode.Open throws FileNotFoundException when no settings have been saved yet, which
        // lands in the catch below.
        using (FileStream fileStream = new FileStream(settingsFilePath, FileMode.Open))
          applicationSettings = (ApplicationSettings) BaseModel.LoadStream((Stream) fileStream);
      }
      catch (Exception ex)
      {
        applicationSettings = new ApplicationSettings();
        Trace.WriteLine("Unable to read application settings: " + ex.ToString());
      }
      return applicationSettings;
    }

    /// <summary>
    /// The path is the local application data folder, a backslash, and IRSettings.dat.
    /// </summary>
    private static string GetSettingsFilePath()
    {
      string str = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
      return str + "\\" + "IRSettings.dat";
    }

    /// <summary>
    /// Serializes the whole object graph, custom widgets included. FileMode.Create truncates an
    /// existing file or creates a new one. Failures are written to Trace and swallowed, so callers
    /// get no signal that saving failed.
    /// </summary>
    public void Save()
    {
      try
      {
        string settingsFilePath = ApplicationSettings.GetSettingsFilePath();
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        using (FileStream fileStream = new FileStream(settingsFilePath, FileMode.Create))
          binaryFormatter.Serialize((Stream) fileStream, (object) this);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("Unable to save application settings: " + ex.ToString());
      }
    }

    /// <summary>
    /// Builds a name that no saved custom widget collection uses yet. The base is the widget's own
    /// name when the collection holds exactly one widget, otherwise Custom. A counter from 1 is
    /// appended until FindCustomWidgetWithName finds no match. Example: with Custom 1 and Custom 2
    /// already saved, a two-widget collection tries Custom 1 and Custom 2, then returns Custom 3. A
    /// lone widget named Label gives Label 1 if that name is free.
    /// </summary>
    public string CreateCustomWidgetName(WidgetModelCollection customWidget)
    {
      string baseName = "Custom";
      if (customWidget.Count == 1)
        baseName = customWidget[0].Name;
      int num = 1;
      string name;
      do
      {
        // num++ appends the current value and then advances it for the next try.
        name = baseName + " " + (object) num++;
      }
      while (this.FindCustomWidgetWithName(name) != null);
      return name;
    }

    /// <summary>
    /// Linear search by exact, case-sensitive string equality; returns the first match or null.
    /// </summary>
    private WidgetModelCollection FindCustomWidgetWithName(string widgetName)
    {
      foreach (WidgetModelCollection customWidget in (IEnumerable) this.customWidgets)
      {
        if (customWidget.Name == widgetName)
          return customWidget;
      }
      return (WidgetModelCollection) null;
    }

    /// <summary>
    /// Shared by the constructor and OnDeserialization so that the watch on customWidgets exists on
    /// both paths.
    /// </summary>
    private void AddAllWatches()
    {
      this.WatchChildModelChange((BaseModelCollection) this.customWidgets);
    }

    /// <summary>
    /// BinaryFormatter calls this once the graph is rebuilt; no constructor ran, so the watch must
    /// be added here.
    /// </summary>
    public virtual void OnDeserialization(object sender)
    {
      this.AddAllWatches();
    }
  }
}
