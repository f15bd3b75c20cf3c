using System.Collections.Generic;

namespace TelviNix.Model
{
    /// <summary>
    /// Model class that represents an email prepared by the operator to be sent
    /// shortly after the generation of the pdf report after the visit. The rules are
    /// specific by country, but each operator can change them manually.
    /// </summary>
    public class PdfEmail
    {

        /// <summary>
        /// Id of the visit in which the email is sent as an attachment.
        /// </summary>
        public int idVisit { get; set; }

        /// <summary>
        /// The subject of the email.
        /// </summary>
        public string subject { get; set; }    
        
        /// <summary>
        /// The free text email that can be modified by the operator.
        /// </summary>
        public string emailText { get; set; }   
        

        /// <summary>
        /// The recipient email addresses.
        /// </summary>
        public List<string> emailAddresses { get; set; }
    }
}
