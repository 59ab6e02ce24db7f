namespace ZalbeDor.Widget
{
   /// <summary>
   /// Structure indicating enabled state
   /// </summary>
   public interface IEnabledProperty
   {
       /// <summary>
       /// Widgets offering this can be turned on or off.
       /// </summary>
       bool Enabled
       {
           get;
           set;
       }
   }
}
