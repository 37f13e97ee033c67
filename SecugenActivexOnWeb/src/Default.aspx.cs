/*
 * An ASP.NET page that prepares a SecuGen fingerprint manager on every load and, when the button
 * is clicked, decodes two text-encoded templates from the request fields "min1" and "min2" into
 * byte buffers and matches them as ISO 19794 templates, writing the outcome to the response.
 * Page_Load runs before the click handler, so the manager is always set up before matching.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using SecuGen.FDxSDKPro.Windows;

namespace SecugenActivexOnWeb
{
	/// <summary>
	/// Summary description for _Default.
	/// </summary>
	public class _Default : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.Button Button1;

		/// <summary>
		/// Each request creates a new page instance, so the manager is initialized again on every
		/// load.
		/// </summary>
		private SGFingerPrintManager manager = new SGFingerPrintManager();
		/// <summary>
		/// Stays 0 if any setup step fails, and then the buffers are sized by the text length
		/// alone.
		/// </summary>
		private int max_template_size = 0;
		

		#region ---------------- Import DLL -------------
		[DllImport("SgTextBaseEnDe.dll")]
		private static extern void SgByteToText(Byte[] byteData, int byteDataSize, StringBuilder textData);
		[DllImport("SgTextBaseEnDe.dll")]
		private static extern void SgTextToByte(string textData, Byte[] byteData, out int byteDataSize);
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// ********** Initialize **********
			InitializeFDx();
		}

		protected void OnClick(Object sender, EventArgs e) 
		{
             
		}

		protected void Button1_Click(Object sender, System.EventArgs e)
		{
			// A missing field concatenates as empty, giving just "=".
			String Text1 = Request["min1"] + "=";
			String Text2 = Request["min2"] + "=";

			// Decoded text never yields more bytes than it has characters.
			Byte[] ichartemp1 = new Byte[Math.Max(max_template_size, Text1.Length)];
			Byte[] ichartemp2= new Byte[Math.Max(max_template_size, Text2.Length)];

			int bytesCount1 = 0;
			int bytesCount2 = 0;
			// The decoded byte counts are not used afterwards; the matcher is given the whole
			// buffers at offset 0.
			SgTextToByte(Text1, ichartemp1, out bytesCount1);
			SgTextToByte(Text2, ichartemp2, out bytesCount2);

            bool matched = false;
            Int32 error = manager.MatchIsoTemplate(ichartemp1, 0, ichartemp2, 0, SGFPMSecurityLevel.NORMAL, ref matched);
            // The matched flag is read only when the call returned ERROR_NONE.
            if ((Int32) SGFPMError.ERROR_NONE != error)
            {
                Response.Write("MatchIsoTemplate Error" + error);
            }
            else if (matched)
            {
                Response.Write("*********Two templates match ************.");
            }
            else
            {
                Response.Write("******** Two templates don't match *************.");
            }			
            
		}

		// ======================================================================
		//  FDX Specific Functions
		// ======================================================================
		private void InitializeFDx()
		{
			// Setup runs as Init, then SetTemplateFormat, then GetMaxTemplateSize; the first
			// failure writes its error code and skips the remaining steps.
			Int32 error = manager.Init(SGFPMDeviceName.DEV_FDU03);
			bool retBool = ((Int32) SGFPMError.ERROR_NONE == error);

			if (false == retBool)
			{
				Response.Write("Init Failed. Reason: " + error );
				return;
			}
            
            error = manager.SetTemplateFormat(SGFPMTemplateFormat.ISO19794);
			retBool = ((Int32) SGFPMError.ERROR_NONE == error);

			if (false == retBool)
			{
				Response.Write("SetTemplateFormat Error" + error );
				return;
			}

			error = manager.GetMaxTemplateSize(ref max_template_size);
			retBool = ((Int32) SGFPMError.ERROR_NONE == error);

			if (false == retBool)
			{
				Response.Write("GetMaxTemplateSize Error" + error );
				return;
			}
		}
	}
}
