/*
 * Holds the tenant and company details returned by SEP recovery, along with a success message.
 */
namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery;

public class SEPRecoveryResponse
{
	public string ERPTenantID { get; set; }
	public string SEPTenantID { get; set; }
	public string SEPCompanyName { get; set; }
	public string SEPSubdomainName { get; set; }
	public string SEPCompanyTIN { get; set; }
	public string SEPCompanyBRN { get; set; }
	public string SEPCompanyEmail { get; set; }
	public string SEPCompanyContactNo { get; set; }
	public string SEPCompanyAddress { get; set; }
	public int SEPEInvoiceCutOffDay { get; set; }
	public bool Enabled { get; set; }
	
	/// <summary>
	/// Because the setter is internal, only code in this assembly can assign the message, while
	/// other code can still read it.
	/// </summary>
	public string SuccessMessage { get; internal set; }
}
