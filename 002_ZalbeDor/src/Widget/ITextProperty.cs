namespace ZalbeDor.Widget
{
   /// <summary>
   /// Structure indicating text information
   /// </summary>
   public interface ITextProperty
   {
       /// <summary>
       /// Widgets offering this show this text.
       /// </summary>
       string Text
       {
           get;
           set;
       }
   }
}
