namespace ZalbeDor.Widget
{
   /// <summary>
   /// Structure indicating the screen to jump to
   /// </summary>
   public interface IJumpToProperty
   {
       /// <summary>
       /// Holds the name of the screen to go to when this widget is used.
       /// </summary>
       string JumpTo
       {
           get;
           set;
       }
   }
}
