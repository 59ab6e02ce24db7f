namespace ZalbeDor.Widget
{
   /// <summary>
   /// Structure indicating font information
   /// </summary>
   public interface IFontProperty
   {
       /// <summary>
       /// Widgets that show text offer this font and colour.
       /// </summary>
       System.Drawing.Font Font
       {
           get;
           set;
       }

       System.Drawing.Color TextColor
       {
           get;
           set;
       }
   
   }
}
