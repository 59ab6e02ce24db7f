using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using IxteTor.Change;
using Xunit;
using ZalbeDor;
using ZalbeDor.Field;
using ZalbeDor.Widget;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ModelTests
    {
        public ModelTests()
        {
            ChangeHistory.Instance.Clear();
        }

        internal static ScreenModel ScreenWith(params WidgetModel[] widgets)
        {
            ScreenModel screen = new ScreenModel("Main");
            foreach (WidgetModel widget in widgets)
            {
                screen.WidgetModels.Add(widget);
                screen.CurrentWidgetModels.Add(widget);
            }
            return screen;
        }

        internal static ButtonWidgetModel Button(int x, int y, int width, int height)
        {
            ButtonWidgetModel button = new ButtonWidgetModel();
            button.Location = new Point(x, y);
            button.Size = new Size(width, height);
            return button;
        }

        [Fact]
        public void SavedProjectLoadsWithItsSectionsScreensWidgetsAndTexts()
        {
            ProjectModel project = new ProjectModel();
            SimpleTextModel overview = (SimpleTextModel)project[0];
            overview.RichText = @"{\rtf1 Overview text}";
            ScreenModel screen = (ScreenModel)((GroupModel)project[1])[0];
            ButtonWidgetModel button = Button(10, 20, 40, 15);
            button.Text = "OK";
            button.FieldModels["Description"].Value = "Saves the form";
            screen.WidgetModels.Add(button);
            screen.ScreenDescriptionRTF = @"{\rtf1 The first screen}";

            string path = Path.Combine(Path.GetTempPath(), "Saved Spec.lspec");
            project.SaveFile(path);
            ProjectModel loaded = ProjectModel.LoadFile(path);

            Assert.Equal("Saved Spec", loaded.Name);
            Assert.Equal(new[] { "Overview", "Screens", "Appendix" },
                new[] { loaded[0].Name, loaded[1].Name, loaded[2].Name });
            Assert.Equal(@"{\rtf1 Overview text}", ((SimpleTextModel)loaded[0]).RichText);
            ScreenModel loadedScreen = (ScreenModel)((GroupModel)loaded[1])[0];
            Assert.Equal("Screen 1", loadedScreen.Name);
            Assert.Equal("Screen 2", ((GroupModel)loaded[1])[1].Name);
            Assert.Equal(@"{\rtf1 The first screen}", loadedScreen.ScreenDescriptionRTF);
            ButtonWidgetModel loadedButton = (ButtonWidgetModel)loadedScreen.WidgetModels[0];
            Assert.Equal("OK", loadedButton.Text);
            Assert.Equal(new Rectangle(10, 20, 40, 15), new Rectangle(loadedButton.Location, loadedButton.Size));
            Assert.Equal("Saves the form", loadedButton.FieldModels["Description"].Value);
            Assert.True(loadedButton.HasFootnote);

            // A file holding objects of types that a project doesn't hold is refused unread.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, new System.Collections.Hashtable());
            }
            Assert.Throws<SerializationException>(() => ProjectModel.LoadFile(path));
        }

        [Fact]
        public void ProjectSavedWithItselfSelectedLoadsAgain()
        {
            ProjectModel project = new ProjectModel();
            project.CurrentModel = project;

            string path = Path.Combine(Path.GetTempPath(), "Top Selected.lspec");
            project.SaveFile(path);
            ProjectModel loaded = ProjectModel.LoadFile(path);

            Assert.Same(loaded, loaded.CurrentModel);
            Assert.Equal(new[] { "Overview", "Screens", "Appendix" },
                new[] { loaded[0].Name, loaded[1].Name, loaded[2].Name });
            Assert.Equal("Screen 2", ((GroupModel)loaded[1])[1].Name);
        }

        [Fact]
        public void AnEditIsUndoneAndRedone()
        {
            ButtonWidgetModel button = Button(10, 20, 40, 15);
            ChangeHistory.Instance.Clear();

            button.Location = new Point(50, 60);
            ChangeHistory.Instance.Undo();
            Assert.Equal(new Point(10, 20), button.Location);
            ChangeHistory.Instance.Redo();
            Assert.Equal(new Point(50, 60), button.Location);

            // A grid column's image is cleared by setting none.
            GridColumnModel column = new GridColumnModel("Column", 1);
            column.Image = new Bitmap(5, 5);
            column.Image = null;
            Assert.Null(column.Image);
        }

        [Fact]
        public void UndoingAnInsertRemovesTheWidgetAgain()
        {
            ScreenModel screen = new ScreenModel("Main");
            ChangeHistory.Instance.Clear();
            ((System.Collections.IList)screen.WidgetModels).Insert(0, new LabelWidgetModel());

            ChangeHistory.Instance.Undo();
            Assert.Empty(screen.WidgetModels);
            ChangeHistory.Instance.Redo();
            Assert.Single(screen.WidgetModels);
        }

        [Fact]
        public void TabMultiLineChangeIsUndone()
        {
            TabWidgetModel tab = new TabWidgetModel();
            ChangeHistory.Instance.Clear();
            tab.MultiLine = true;

            ChangeHistory.Instance.Undo();
            Assert.False(tab.MultiLine);
        }

        [Fact]
        public void SelectedWidgetsAreAlignedSizedSpacedCenteredAndOrdered()
        {
            ButtonWidgetModel first = Button(10, 10, 20, 10);
            ButtonWidgetModel second = Button(50, 40, 40, 30);
            ButtonWidgetModel third = Button(130, 90, 20, 10);
            ScreenModel screen = ScreenWith(first, second, third);

            screen.AlignLefts(second);
            Assert.All(new[] { first, second, third }, w => Assert.Equal(50, w.Location.X));
            screen.AlignRights(first);
            Assert.Equal(new[] { 50, 30, 50 }, new[] { first.Location.X, second.Location.X, third.Location.X });
            screen.AlignMiddles(second);
            Assert.Equal(new[] { 50, 40, 50 }, new[] { first.Location.Y, second.Location.Y, third.Location.Y });

            screen.MakeSameWidth(second);
            screen.MakeSameHeight(first);
            Assert.All(new[] { first, second, third }, w => Assert.Equal(new Size(40, 10), w.Size));

            first.Location = new Point(0, 0);
            second.Location = new Point(50, 0);
            third.Location = new Point(200, 0);
            screen.MakeSpacingEqual(ScreenModel.DirectionEnum.Horizontal);
            Assert.Equal(new[] { 0, 100, 200 }, new[] { first.Location.X, second.Location.X, third.Location.X });
            screen.AdjustSpacing(ScreenModel.DirectionEnum.Horizontal, -30);
            Assert.Equal(new[] { 0, 70, 140 }, new[] { first.Location.X, second.Location.X, third.Location.X });
            screen.RemoveSpacing(ScreenModel.DirectionEnum.Horizontal);
            Assert.Equal(new[] { 0, 40, 80 }, new[] { first.Location.X, second.Location.X, third.Location.X });

            screen.CenterInScreen(ScreenModel.DirectionEnum.Horizontal);
            Assert.Equal(100, first.Location.X); // 120 wide on a 320 wide screen
            first.Size = new Size(300, 10);
            first.Location = new Point(0, 0);
            screen.CenterInScreen(ScreenModel.DirectionEnum.Horizontal);
            Assert.Equal(10, first.Location.X); // the first widget spans the group, 300 wide

            screen.CurrentWidgetModels.Clear();
            screen.CurrentWidgetModels.Add(first);
            screen.BringToFront();
            Assert.Same(first, screen.WidgetModels[2]);
            screen.SendToBack();
            Assert.Same(first, screen.WidgetModels[0]);
        }

        [Fact]
        public void SiblingAndChildAreAddedWithUniqueScreenNames()
        {
            ProjectModel project = new ProjectModel();
            ScreenModel screen1 = (ScreenModel)project.CurrentModel;

            ScreenModel sibling = new ScreenModel("Screen 1");
            project.AddModel(screen1, sibling, false);
            GroupModel screens = (GroupModel)project[1];
            Assert.Same(sibling, screens[1]);
            Assert.Equal("Screen 1 1", sibling.Name);
            Assert.Same(sibling, project.CurrentModel);

            SimpleTextModel appendix = (SimpleTextModel)project[2];
            ScreenModel child = new ScreenModel("None");
            project.AddModel(appendix, child, true);
            Assert.Same(child, appendix[0]);
            Assert.Equal("None 1", child.Name);
        }

        [Fact]
        public void ACopiedScreenHasItsOwnWidgetsAndNothingSelected()
        {
            ButtonWidgetModel button = Button(10, 10, 20, 10);
            ScreenModel screen = ScreenWith(button);
            screen.ScreenProperties.ScreenSize = new Size(200, 100);

            ScreenModel copy = (ScreenModel)screen.Clone();
            Assert.Empty(copy.CurrentWidgetModels);
            Assert.Equal("Main", copy.Name);
            Assert.Equal(new Size(200, 100), copy.ScreenProperties.ScreenSize);
            WidgetModel copiedButton = copy.WidgetModels[0];
            Assert.NotSame(button, copiedButton);
            copiedButton.Location = new Point(99, 99);
            Assert.Equal(new Point(10, 10), button.Location);
            copy.ScreenProperties.ScreenSize = new Size(300, 300);
            Assert.Equal(new Size(200, 100), screen.ScreenProperties.ScreenSize);
        }

        [Fact]
        public void AScreenBasedOnAnotherTakesItsWidgetsAndSizeUnlessTheChainLoops()
        {
            ProjectModel project = new ProjectModel();
            ScreenModelConverter.ProjectModel = project;
            GroupModel screens = (GroupModel)project[1];
            ScreenModel first = (ScreenModel)screens[0];
            ScreenModel second = (ScreenModel)screens[1];
            second.WidgetModels.Add(Button(10, 10, 20, 10));
            second.ScreenProperties.ScreenSize = new Size(200, 100);
            first.ScreenProperties.BasedOn = second.Name;
            Assert.Single(first.InheritedWidgetModels);
            Assert.Equal(new Size(200, 100), first.ScreenProperties.ScreenSize);

            // A rename can leave two screens based on each other; then each stands alone.
            ScreenModel third = new ScreenModel("Screen 3");
            screens.Add(third);
            second.ScreenProperties.BasedOn = third.Name;
            first.Name = third.Name;
            System.Threading.Tasks.Task<WidgetModel[]> inherited =
                System.Threading.Tasks.Task.Run(() => first.InheritedWidgetModels);
            Assert.True(inherited.Wait(5000));
            Assert.Empty(inherited.Result);
            Assert.Equal(new Size(320, 240), first.ScreenProperties.ScreenSize);
        }

        [Fact]
        public void ScreenSizeOutsideItsRangeIsRefused()
        {
            ScreenModel screen = new ScreenModel("Main");
            Assert.Throws<ArgumentException>(() => screen.ScreenProperties.ScreenSize = new Size(501, 100));
            Assert.Equal(new Size(320, 240), screen.ScreenProperties.ScreenSize);
        }

        [Fact]
        public void ADescriptionMakesAWidgetFootnoted()
        {
            LabelWidgetModel label = new LabelWidgetModel();
            Assert.False(label.HasFootnote);
            StringFieldModel description = (StringFieldModel)label.FieldModels["Description"];
            Assert.True(description.IsRtf);

            description.Value = "Shows the total";
            Assert.True(label.HasFootnote);
        }

        [Fact]
        public void BackupIsWrittenAndDestroyed()
        {
            ProjectModel project = new ProjectModel();
            project.BackUpFile();
            string[] backups = ProjectModel.GetBackUpFiles();
            Assert.Single(backups);
            Assert.Equal("Screen 1", ((GroupModel)ProjectModel.LoadFile(backups[0])[1])[0].Name);

            project.DestroyBackUp();
            Assert.Empty(ProjectModel.GetBackUpFiles());
        }

        [Fact]
        public void ApplicationSettingsAreSavedAndLoaded()
        {
            ApplicationSettings settings = new ApplicationSettings();
            settings.AutoBackUp = 3;
            settings.AutomaticallyLoadTutorial = false;
            settings.NormalColor = Color.Blue;
            settings.Save();

            ApplicationSettings loaded = ApplicationSettings.Load();
            Assert.Equal(3, loaded.AutoBackUp);
            Assert.False(loaded.AutomaticallyLoadTutorial);
            Assert.Equal(Color.Blue.ToArgb(), loaded.NormalColor.ToArgb());
        }

        /// <summary>
        /// Writes the settings as an older version did: one "gridSize" instead of the grid width
        /// and height, and neither the tutorial flag nor the back-up interval.
        /// </summary>
        private class OlderSettingsWriter : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                for (Type type = obj.GetType(); type != typeof(object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        string name = type == obj.GetType() || !field.IsPrivate ? field.Name : type.Name + "+" + field.Name;
                        if (field.IsNotSerialized || name.StartsWith("grid") ||
                            name == "automaticallyLoadTutorial" || name == "autoBackUp")
                        {
                            continue;
                        }
                        info.AddValue(name, field.GetValue(obj), field.FieldType);
                    }
                }
                info.AddValue("gridSize", 7f);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void OlderSettingsFileIsReadUnderOldNamesAndDefaults()
        {
            ApplicationSettings settings = new ApplicationSettings();
            settings.AutoBackUp = 3;
            settings.AutomaticallyLoadTutorial = false;
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(ApplicationSettings), new StreamingContext(StreamingContextStates.All),
                new OlderSettingsWriter());
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.SurrogateSelector = selector;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "IRSettings.dat");
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                formatter.Serialize(stream, settings);
            }

            ApplicationSettings loaded = ApplicationSettings.Load();
            Assert.Equal(7f, loaded.GridWidth);
            Assert.Equal(7f, loaded.GridHeight);
            Assert.True(loaded.AutomaticallyLoadTutorial);
            Assert.Equal(10, loaded.AutoBackUp);
        }
    }
}
