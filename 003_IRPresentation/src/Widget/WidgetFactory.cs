/*
 * Holds the fixed list of widget kinds, each pairing a prototype model with a prototype widget and
 * a bitmap, and uses that list to map models to widgets and to image indices. The constructor
 * fills widgetBuilders first, then loads one bitmap per builder plus a trailing custom bitmap,
 * then derives the gray list from that color list, so the array order fixes every image index.
 * CreateGUI and FindImageIndexForWidgetModel both scan the builders in order and take the first
 * one whose model prototype has exactly the same runtime type as the given model.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZalbeDor.Widget;
using IxteTor;

namespace IRPresentation.Widget
{
    public class WidgetFactory
    {
        private WidgetBuilder[] widgetBuilders;
        private ImageList widgetImageList;
        private ImageList grayWidgetImageList;
        
        public WidgetFactory()
        {
            // Order matters here, because a builder's position is also its image index. Some kinds
            // share a widget class: Hyperlink and Rectangle use LabelWidget, and Textarea uses
            // TextBoxWidget. Their model types still differ, so each model type matches one
            // builder.
            widgetBuilders = new WidgetBuilder[] {new WidgetBuilder("Button", new ButtonWidgetModel(), new ButtonWidget(), "ButtonWidget.bmp"),
                                    new WidgetBuilder("Calendar", new CalendarWidgetModel(), new CalendarWidget(), "CalendarWidget.bmp"),
                                    new WidgetBuilder("Checkbox", new CheckBoxWidgetModel(), new CheckBoxWidget(), "CheckBoxWidget.bmp"),
                                    new WidgetBuilder("Combobox", new ComboBoxWidgetModel(), new ComboBoxWidget(), "ComboBoxWidget.bmp"),
                                    new WidgetBuilder("Grid", new GridWidgetModel(), new GridWidget(), "GridWidget.bmp"),
                                    new WidgetBuilder("Groupbox", new GroupBoxWidgetModel(), new GroupBoxWidget(), "GroupBoxWidget.bmp"),
                                    new WidgetBuilder("Hyperlink", new HyperlinkWidgetModel(), new LabelWidget(), "HyperlinkWidget.bmp"),
                                    new WidgetBuilder("Image", new ImageWidgetModel(), new ImageWidget(), "ImageWidget.bmp"),
                                    new WidgetBuilder("Label", new LabelWidgetModel(), new LabelWidget(), "LabelWidget.bmp"),
                                    new WidgetBuilder("Listbox", new ListBoxWidgetModel(), new ListBoxWidget(), "ListBoxWidget.bmp"),
                                    new WidgetBuilder("Menu", new MenuWidgetModel(), new MenuWidget(), "MenuWidget.bmp"),
                                    new WidgetBuilder("Radio", new RadioWidgetModel(), new RadioWidget(), "RadioWidget.bmp"),
                                    new WidgetBuilder("Rectangle", new RectangleWidgetModel(), new LabelWidget(), "RectangleWidget.bmp"),
                                    new WidgetBuilder("Tab", new TabWidgetModel(), new TabWidget(), "TabWidget.bmp"),
                                    new WidgetBuilder("Textarea", new TextAreaWidgetModel(), new TextBoxWidget(), "TextAreaWidget.bmp"),
                                    new WidgetBuilder("Textbox", new TextBoxWidgetModel(), new TextBoxWidget(), "TextBoxWidget.bmp"),
                                    new WidgetBuilder("Tree", new TreeWidgetModel(), new TreeWidget(), "TreeWidget.bmp")
                                    };

            // The color list must exist first, because the gray list is copied from it.
            widgetImageList = CreateImageList();
            grayWidgetImageList = CreateGrayScaleImageList();
        }
        
        public ImageList WidgetImageList
        {
            get
            {
                return widgetImageList;
            }
        }
        
        public ImageList GrayWidgetImageList
        {
            get
            {
                return grayWidgetImageList;
            }
        }
        
        /// <summary>
        /// The custom bitmap is added last. With one image per resource, the 17 builders take
        /// indices 0 to 16 and the custom bitmap takes 17.
        /// </summary>
        public int CustomWidgetImageIndex
        {
            get
            {
                return widgetImageList.Images.Count - 1;
            }
        }
        
        /// <summary>
        /// Loads embedded resources of this assembly named by the fixed prefix plus each builder's
        /// BitmapName, in builder order, then appends CustomWidget.bmp.
        /// </summary>
        private ImageList CreateImageList()
        {
            ImageListBuilder imageListBuilder = new ImageListBuilder();
            
            string resourceName = "IRPresentation.Resources.WidgetBitmaps.";
            
            foreach (WidgetBuilder widgetBuilder in widgetBuilders)
            {
                imageListBuilder.AddFromResource(resourceName + widgetBuilder.BitmapName, Assembly.GetExecutingAssembly());
            }
            
            imageListBuilder.AddFromResource(resourceName + "CustomWidget.bmp", Assembly.GetExecutingAssembly());
            
            return imageListBuilder.ImageList;
        }
        
        private ImageList CreateGrayScaleImageList()
        {
            ImageList grayWidgetImageList = new ImageList();
            
            foreach (Image image in widgetImageList.Images)
            {
                grayWidgetImageList.Images.Add(image);
            }

            // Each matrix gives R, G and B the same weighted sum of the three input channels, so
            // each pass yields gray pixels; with srcN, a pixel of (100, 50, 0) becomes 0.6 × 150 =
            // 90 in every channel.
            ColorMatrix srcN = new ColorMatrix(new float[][] {new float[] { 0.6f, 0.6f, 0.6f, 0, 0},
                    new float[] { 0.6f, 0.6f, 0.6f, 0, 0},
                    new float[] { 0.6f, 0.6f, 0.6f, 0, 0},
                    new float[] {     0, 0, 0, 1, 0, 0},
                    new float[] {     0, 0, 0, 0, 1, 0},
                    new float[] {     0, 0, 0, 0, 0, 1}
            });

            ColorMatrix dstN = new ColorMatrix(new float[][] {
				new float[] { 0.3f, 0.3f, 0.3f, 0, 0},
				new float[] { 0.3f, 0.3f, 0.3f, 0, 0},
				new float[] { 0.3f, 0.3f, 0.3f, 0, 0},
				new float[] { 1f, 0, 0, 1, 0, 0},
				new float[] { 1f, 0, 0, 0, 1, 0},
				new float[] { 1f, 0, 0, 0, 0, 1}
            });

            
            for (int counter = 0; counter < grayWidgetImageList.Images.Count; counter++)
            {
                Image image = grayWidgetImageList.Images[counter];
                Graphics graphics = Graphics.FromImage(image);
                ImageAttributes imageAttributes = new ImageAttributes();
                
                // dstN is applied first and srcN second, and each pass draws the image over
                // itself; the shared ImageAttributes takes the new matrix before each draw.
                AdjustImageColors(imageAttributes, dstN, graphics, image);
                AdjustImageColors(imageAttributes, srcN, graphics, image);
                
                imageAttributes.Dispose();
                graphics.Dispose();
                // Assigning the image back stores the adjusted version in the list.
                grayWidgetImageList.Images[counter] = image;
            }

            return grayWidgetImageList;
        }
        
        /// <summary>
        /// Sets the matrix, then redraws the whole image at its own size, so every pixel goes
        /// through the matrix once per call.
        /// </summary>
        private static void AdjustImageColors(ImageAttributes imageAttributes, ColorMatrix colorMatrix, Graphics graphics, Image image)
        {
            imageAttributes.SetColorMatrix(colorMatrix);
            graphics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
                0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
        }
        
        /// <summary>
        /// Returns the internal array itself, in the same order as both image lists.
        /// </summary>
        public WidgetBuilder[] WidgetBuilders
        {
            get
            {
                return widgetBuilders;
            }
        }
        
        /// <summary>
        /// Returns the position of the first matching builder, which is also its index in both
        /// image lists. Returns -1 when the model is null or no builder has its exact type, for
        /// example a subclass of TreeWidgetModel.
        /// </summary>
        public int FindImageIndexForWidgetModel(WidgetModel widgetModel)
        {
            int widgetImageIndex = 0;
            
            foreach (WidgetBuilder widgetBuilder in widgetBuilders)
            {
                if (widgetBuilder.CanCreateGuiWithModel(widgetModel))
                {
                    return widgetImageIndex;
                }
                
                widgetImageIndex++;
            }
            
            return -1;
        }

        /// <summary>
        /// Returns null in the same cases where FindImageIndexForWidgetModel returns -1.
        /// </summary>
        public BaseWidget CreateGUI(WidgetModel widgetModel)
        {   
            foreach (WidgetBuilder widgetBuilder in widgetBuilders)
            {
                if (widgetBuilder.CanCreateGuiWithModel(widgetModel))
                {
                    return widgetBuilder.CreateGui(widgetModel);
                }
            }
            
            return null;
        }

        /// <summary>
        /// Prototype pair for one widget kind: new models come from cloning modelPrototype, and new
        /// widgets come from asking guiPrototype to build a fresh instance for a given model.
        /// </summary>
        public class WidgetBuilder
        {
            private readonly WidgetModel modelPrototype;
            private readonly BaseWidget guiPrototype;
            public readonly string Name;
            public readonly string BitmapName;

            public WidgetBuilder(string name, WidgetModel modelPrototype, BaseWidget guiPrototype, string bitmapName)
            {
                Name = name;
                this.modelPrototype = modelPrototype;
                this.guiPrototype = guiPrototype;
                BitmapName = bitmapName;
            }
            
            public WidgetModel CreateModel()
            {
                return modelPrototype.Clone() as WidgetModel;
            }
            
            public bool CanCreateGuiWithModel(WidgetModel widgetModel)
            {
                // Compares exact types, not assignability, so a derived model type never matches
                // its base type's builder.
                if (widgetModel != null && widgetModel.GetType() == modelPrototype.GetType())
                {
                    return true;
                }
                return false;
            }
            
            public BaseWidget CreateGui(WidgetModel widgetModel)
            {
                // The prototype serves only as a factory; for TreeWidget, CreateNew returns a new
                // widget bound to the model.
                return guiPrototype.CreateNew(widgetModel);
            }
        }
    }
}
