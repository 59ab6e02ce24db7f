/*
 * Opens support channels for the running application: a prefilled mail message, or the vendor home
 * and purchase pages. The product name from Application.ProductName goes into the mail subject and
 * the error caption.
 */
using System;
using System.Windows.Forms;

namespace IxteTor
{
    public class TechSupport
    {
        private static string supportEmailAddress = "product_support@vendor.example";

	internal const string BuyNowLocation = @"http://www.vendor.example/buy.aspx";

	private static string webHome = @"http://www.vendor.example";
        private static string productName = Application.ProductName;

	public static void DisplaySupportEmail()
	{
            // Any failure to start the mail handler is silently ignored.
            try
	    {
		string emailAddress = "mailto:" + supportEmailAddress + "?subject=Problem/Question about " + productName;
		System.Diagnostics.Process.Start( emailAddress );
	    }
	    catch( System.Exception )
	    {
	    }
            catch
            {
            }
	}

	public static void DisplayWebHome()
	{
	    DisplayWebPage(webHome);
	}

	public static void DisplayBuyNow()
	{
	    DisplayWebPage(BuyNowLocation);
	}

	private static void DisplayWebPage(string fileOrURL)
	{
	    try
	    {
		System.Diagnostics.Process.Start("IExplore.exe", fileOrURL);
	    }
	    catch
	    {
		// A browser that fails to start is reported in a message box captioned with the product
		// name.
		MessageBox.Show("We're sorry, but there was displaying the file or URL (" +
                                    (fileOrURL == null ? "Unknown" : fileOrURL) +
				    "). Is Internet Explorer installed on your computer?", productName);
	    }
	}
    }
}
