/*
 * Groups plain data classes made only of settable properties, with no methods, shared state or
 * required call order. They carry report format entries, email and attachment details, document
 * numbering settings, a result flag with an error message, and tax settings. Most string
 * properties start as null!, which only silences nullable-reference warnings. Those properties
 * still hold null until a caller assigns them, so readers must assign or check them before use.
 */
using System;
using System.Collections;

namespace JalreTro.Application.Common.Helpers
{
    public class ReportFormatItem
    {
        /// <summary>
        /// This property is still null right after construction, even though its type is declared
        /// non-nullable.
        /// </summary>
        public string ReportID { get; set; } = null!; 
        public string ReportTitle { get; set; } = null!;
        /// <summary>
        /// Applying ! to a numeric literal has no effect here. DisplaySeq simply starts at 0.
        /// </summary>
        public decimal DisplaySeq { get; set; } = 0!;
        /// <summary>
        /// IsSystem is a string rather than a bool, and no parsing or validation of its text
        /// happens in this class.
        /// </summary>
        public string IsSystem { get; set; } = null!;
    }

    public class ReportEmailInfo
    {
        public string EmailTo { get; set; } = null!;
        /// <summary>
        /// ArrayList is non-generic, so elements come back as object and need casts. Both CC and
        /// BCC stay null until set.
        /// </summary>
        public ArrayList CC { get; set; } = null!;
        public ArrayList BCC { get; set; } = null!;
        public string Subject { get; set; } = null!;
        public string Body { get; set; } = null!;
    }

    public class ReportInfo
    {
        /// <summary>
        /// ReportStream is typed as a string, so any binary content has to be carried as text.
        /// </summary>
        public string ReportStream { get; set; } = null!; 
        public string AttachmentMediaType { get; set; } = null!;
        public string AttachmentName { get; set; } = null!;
    }

    public class DocuemntPrefixInfo
    {
        public string AcDocumentAsID { get; set; } = null!;
        public string Prefix { get; set; } = null!;
        /// <summary>
        /// LastNumber, Digit and the NextPossible values are strings. Callers must parse them
        /// before doing any arithmetic on them.
        /// </summary>
        public string LastNumber { get; set; } = null!;
        public string Digit { get; set; } = null!;
        public string AcDocumentAsDesc { get; set; } = null!;
        public string YearMonthFormat { get; set; } = null!;
        public string EnableRunningNumberByYearMonth { get; set; } = null!;
        public string Selected { get; set; } = null!;
        public string NextPossibleNumber { get; set; } = null!;
        public string NextPossibleNumberOnly { get; set; } = null!;
    }

    public class DocuemntPrefixYearMonthInfo
    {
        public string AcDocumentYearMonthID { get; set; } = null!;
        public string AcDocumentAsID { get; set; } = null!;
        /// <summary>
        /// YearID is the only non-string member here, and it defaults to 0 rather than null.
        /// </summary>
        public int YearID { get; set; }        
        public string Digit { get; set; } = null!;
        /// <summary>
        /// The twelve values M01 to M12 are separate properties with no indexer, so picking one by
        /// month number needs explicit branching by the caller.
        /// </summary>
        public string M01NextPossibleNumberOnly { get; set; } = null!;
        public string M02NextPossibleNumberOnly { get; set; } = null!;
        public string M03NextPossibleNumberOnly { get; set; } = null!;
        public string M04NextPossibleNumberOnly { get; set; } = null!;
        public string M05NextPossibleNumberOnly { get; set; } = null!;
        public string M06NextPossibleNumberOnly { get; set; } = null!;
        public string M07NextPossibleNumberOnly { get; set; } = null!;
        public string M08NextPossibleNumberOnly { get; set; } = null!;
        public string M09NextPossibleNumberOnly { get; set; } = null!;
        public string M10NextPossibleNumberOnly { get; set; } = null!;
        public string M11NextPossibleNumberOnly { get; set; } = null!;
        public string M12NextPossibleNumberOnly { get; set; } = null!;
    }

    public class TrueFalseResponse
    {
        /// <summary>
        /// Result defaults to false, so a new instance reads as a failure until it is set.
        /// </summary>
        public bool Result { get; set; }
        public string ErrorMessage { get; set; } = null!;
    }

    public class TaxInfo
    {
        public string AcTaxID { get; set; } = null!;
        public string AcTaxDesc { get; set; } = null!;
        public string TaxOption { get; set; } = null!;  
        /// <summary>
        /// TaxPercent is an int, so a rate such as 6 can be stored but a fractional rate cannot.
        /// </summary>
        public int TaxPercent { get; set; } = 0;
        public string TaxType { get; set; } = null!;
        public string AccountNo { get; set; } = null!; 
        public string AccountDesc { get; set; } = null!;
    }

    public class TaxGLInfo
    {
        public string AccountNo { get; set; } = null!;
        public string AccountDesc { get; set; } = null!;
    }

    public class EffectiveTaxInfo
    {
        public string AcTaxID { get; set; } = null!;
        public string AcTaxDesc { get; set; } = null!;
        public string TaxOption { get; set; } = null!;
        public int TaxPercent { get; set; } = 0;
        /// <summary>
        /// EffectiveFrom and EffectiveTo are non-nullable and default to DateTime.MinValue when
        /// unset. Nothing in this class checks that EffectiveFrom comes before EffectiveTo.
        /// </summary>
        public DateTime EffectiveFrom { get; set; }
        public DateTime EffectiveTo { get; set; }
        public string AcSystemTaxID { get; set; } = null!;
    }

    public class CompanyTaxInfo
    {
        public string AcCompanyID { get; set; } = null!;
        public string AcTaxID { get; set; } = null!;      
        public string TaxType { get; set; } = null!;
        public string AccountNo { get; set; } = null!;
        public string AccountDesc { get; set; } = null!;
    }
}
