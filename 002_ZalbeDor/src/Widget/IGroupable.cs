namespace ZalbeDor.Widget
{
   /// <summary>
   /// Structure indicating checked state and group information
   /// </summary>
   public interface IGroupable
   {
       /// <summary>
       /// Checked state, with Group naming the set of widgets this one belongs to.
       /// </summary>
       bool Checked
       {
           get;
           set;
       }
        
       string Group
       {
           get;
           set;
       }
   }
}
