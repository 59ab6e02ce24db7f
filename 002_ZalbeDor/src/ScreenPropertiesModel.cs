/*
 * Holds a screen's own colour, size, picture and picture switch, and lets the screen take all of
 * them from a parent screen named by BasedOn. The getters check IsValidBasedOn on every read: with
 * a valid parent they delegate to the parent's getters, otherwise they return the own fields. The
 * setters reject writes through ValidateBasedOnProperty while a valid parent is set. BasedOn
 * itself is checked by ValidateBasedOn so that no chain of parents leads back to this screen. The
 * Image and UseImage setters keep each other consistent inside change transactions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing;
using ZalbeDor;
using ZalbeDor.Change;
using IxteTor.Change;


namespace ZalbeDor
{
    /// <summary>
    /// Holds a screen's background colour, size and picture, which can instead be taken from a
    /// parent screen named by BasedOn. While BasedOn names an existing screen whose chain of parents
    /// ends, the getters read the parent and the setters throw.
    /// </summary>
    [Serializable]
    public class ScreenPropertiesModel : BaseModel
    {
        /// <summary>
        /// Own values, used only while basedOn names no valid parent; the getters otherwise ignore
        /// them.
        /// </summary>
        private Color backgroundColor;
        private Size screenSize;
        private bool useImage;
        private Image image;
        private string basedOn;

        /// <summary>
        /// A white 320 x 240 screen without picture or parent; ScreenModel gives it its name.
        /// </summary>
        public ScreenPropertiesModel()
            : base( "ScreenProperties" )
        {
            // Fields are assigned directly, not through UpdateValue, inside an
            // IgnoringChangeManager scope on ChangeHistory.Instance.
            using ( IgnoringChangeManager icm = new IgnoringChangeManager( ChangeHistory.Instance ) )
            {
                backgroundColor = Color.White;
                screenSize = new Size( 320, 240 );
                useImage = false;
                image = null;
                basedOn = ScreenModel.NoScreenName;
            }
        }

        /// <summary>
        /// Copy constructor used by Clone; the image reference is copied, so both models share one
        /// Image object, and the clone keeps the same parent name.
        /// </summary>
        protected ScreenPropertiesModel( ScreenPropertiesModel screenPropertiesModel )
            : base( screenPropertiesModel )
        {
            using ( IgnoringChangeManager icm = new IgnoringChangeManager( ChangeHistory.Instance ) )
            {
                backgroundColor = screenPropertiesModel.backgroundColor;
                screenSize = screenPropertiesModel.screenSize;
                useImage = screenPropertiesModel.useImage;
                image = screenPropertiesModel.image;
                basedOn = screenPropertiesModel.basedOn;          
            }
        }
        
        /// <summary>
        /// Creates a copy of this model.
        /// </summary>
        public override object Clone()
        {
            return new ScreenPropertiesModel( this );
        }


        #region "Properties"

        /// <summary>
        /// Selects the parent screen 
        /// </summary>
        [Description( "Select the parent screen." ), TypeConverter(typeof(ScreenModelConverter))]
        public string BasedOn
        {
            get { return basedOn; }
            set
            {
                // Runs before UpdateValue, so the chain check sees the proposed name while the
                // basedOn field still holds the old one.
                ValidateBasedOn(value);
                UpdateValue("BasedOn", ref basedOn, value);
            }
        }

        /// <summary>
        /// Gets or sets the Color of a screen.
        /// </summary>
        [Description("The background color for the screen.")]
        public Color BackgroundColor
        {
            get
            {
                // With a valid parent the parent's own getter is read, which in turn follows its
                // parent up to the top of the chain: if A is based on B and B on nothing, A
                // returns B's colour. Screens based on each other fail IsValidBasedOn, and each
                // returns its own field.
                if (!IsValidBasedOn(basedOn))
                    return backgroundColor;
                else
                    return GetScreenModel(basedOn).ScreenProperties.BackgroundColor;
            }
            set
            {
                // Rejects the write while a valid parent is set, because the value read back would
                // come from the parent and not from this field.
                ValidateBasedOnProperty();
                UpdateValue("BackgroundColor", ref backgroundColor, value);
            }
        }

        /// <summary>
        /// Gets or sets the Size of a screen.
        /// </summary>
        [Description("The size of the screen in millimeters.")]
        public Size ScreenSize
        {
            get
            {
                if(!IsValidBasedOn(basedOn))            
                    return screenSize;   
                else
                    return GetScreenModel(basedOn).ScreenProperties.ScreenSize;     
            }

            set
            {
                // Compares with the own field, not the getter; an equal value skips both the
                // parent check and the range checks.
                if (screenSize != value)
                {
                    ValidateBasedOnProperty();

                    // Width is checked against 10 and 500, height against 10 and 5000, both before
                    // the field changes.
                    ValidateRange("Width", 10, 500, value.Width);
                    ValidateRange("Height", 10, 5000, value.Height);

                    UpdateValue("ScreenSize", ref screenSize, value);
                }

            }
        }

        /// <summary>
        /// Gets or sets the Image of a screen.
        /// </summary>
        [Description("The image to use for the background.")]
        public Image Image
        {
            get
            {
                if (!IsValidBasedOn(basedOn))
                    return image;
                else
                    return GetScreenModel(basedOn).ScreenProperties.Image;
            }

            set
            {

                // The parent check comes before the equality test, so with a valid parent even
                // setting the same image is rejected.
                ValidateBasedOnProperty();

                if (image != value)
                {
                    // A non-null image also switches UseImage on; both updates happen inside one
                    // ChangeTransactionManager and one SuspendManager, which suspends this model's
                    // change events and opens a ModelChangeTransaction around them.
                    using (ChangeTransactionManager ctm = new ChangeTransactionManager(ChangeHistory.Instance))
                    {
                        using (new SuspendManager(this))
                        {
                            if (value != null)
                            {
                                // UseImage's setter opens its own nested SuspendManager; it does
                                // not call back into this setter, because it only clears Image
                                // when set to false.
                                UseImage = true;
                            }

                            UpdateValue("Image", ref image, value);
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Gets or sets the UseImage of a screen.
        /// </summary>
        [Description("Should we use the image as the background?")]
        public bool UseImage
        {
            get
            {
                if (!IsValidBasedOn(basedOn))
                    return useImage;
                else
                    return GetScreenModel(basedOn).ScreenProperties.UseImage;
            }
            set
            {
                if (useImage != value)
                {
                    ValidateBasedOnProperty();

                    using (new SuspendManager(this))
                    {
                        // Turning UseImage off clears Image first; Image's setter sees null and
                        // leaves UseImage alone, so the two setters do not recurse.
                        if (!value)
                        {
                            Image = null;
                        }

                        UpdateValue("UseImage", ref useImage, value);
                    }
                }
            }
        }

        /// <summary>
        /// Shared guard for the value setters: calls ThrowError whenever basedOn currently names a
        /// valid parent.
        /// </summary>
        private void ValidateBasedOnProperty()
        {
            if (IsValidBasedOn(basedOn))
            {
                string message = String.Format("This property is can't be modified because the entire screen is based on another screen ({0}). Please set the 'BasedOn' property to 'None' if you want to change this property.", basedOn);

                ThrowError(message);
            }
        }


        #endregion

        #region Based On Screen

        /// <summary>
        /// The parameter shadows the basedOn field; other screens' fields are read through
        /// ScreenProperties.basedOn. Starting from the proposed parent, the loop climbs while the
        /// current screen's own parent is valid, failing if it meets this screen; afterwards the
        /// current screen is the top of the chain and must not be this screen either.
        /// </summary>
        private void ValidateBasedOn(string basedOn)
        {
            ScreenModel thisScreenModel = GetScreenModel(Name);
            ScreenModel basedOnScreenModel = GetScreenModel(basedOn);

            string message = "Please enter a valid screen name.";

            // Verify we aren't referring to ourself
            if (basedOnScreenModel != null)
            {
                // Example: this is S, the proposed parent is P, P is based on S and S on nothing.
                // P's parent S is valid and P is not S, so it steps to S; S's parent is not valid,
                // the loop ends, and S equals this screen, so the name is rejected.
                while (IsValidBasedOn(basedOnScreenModel.ScreenProperties.basedOn))
                {
                    if (basedOnScreenModel == thisScreenModel)
                    {
                        ThrowError(message);
                    }
                    else
                    {
                        basedOnScreenModel = GetScreenModel(basedOnScreenModel.ScreenProperties.basedOn);
                    }
                }
            }

            // Also catches naming this screen directly. A name with no screen leaves null here,
            // which fails only when this screen's own Name finds no screen either.
            if (basedOnScreenModel == thisScreenModel)
            {
                ThrowError(message);
            }
        }

        /// <summary>
        /// True only when the name matches an existing screen whose chain of parents ends, so
        /// screens based on each other count as having no parent.
        /// </summary>
        public bool IsValidBasedOn(string screenBasedOn)
        {
            // Visited screens: the walk stops at the first screen already seen, so a cycle ends
            // the loop with a non-null screen and the result is false. A name matching no screen
            // leaves the list empty, also false.
            ArrayList screenModels = new ArrayList();
            ScreenModel screenModel = GetScreenModel(screenBasedOn);
            while (screenModel != null && !screenModels.Contains(screenModel))
            {
                screenModels.Add(screenModel);
                screenModel = GetScreenModel(screenModel.ScreenProperties.basedOn);
            }
            return (screenModels.Count > 0 && screenModel == null);
        }

        #endregion
    }
}
