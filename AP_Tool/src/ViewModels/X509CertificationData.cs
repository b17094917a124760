/*
 * Observable holder for certificate details shown in the UI: subject, issuer, a validation error
 * text and an error code. Strings start empty and the code starts at zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;

namespace AP_Tool.ViewModels
{
    public class X509CertificationData:ObservableObject
    {
        private string certificateSubject = "";
        /// <summary>
        /// Each setter stores the value and raises PropertyChanged with the property's name without
        /// comparing old and new values, so assigning the same value still notifies bindings.
        /// </summary>
        public string CertificateSubject
        {
            get { return this.certificateSubject; }
            set
            {
                this.certificateSubject = value;
                this.OnPropertyChanged("CertificateSubject");
            }
        }

        private string certificateIssuer = "";
        public string CertificateIssuer
        {
            get { return this.certificateIssuer; }
            set
            {
                this.certificateIssuer = value;
                this.OnPropertyChanged("CertificateIssuer");
            }
        }

        private string certificateValidationErrorString = "";
        public string CertificateValidationErrorString
        {
            get { return this.certificateValidationErrorString; }
            set
            {
                this.certificateValidationErrorString = value;
                this.OnPropertyChanged("CertificateValidationErrorString");
            }
        }

        /// <summary>
        /// Zero is the initial code; the meaning of other values is not defined here.
        /// </summary>
        private int certificateValidationErrorCode = 0;
        public int CertificateValidationErrorCode
        {
            get { return this.certificateValidationErrorCode; }
            set
            {
                this.certificateValidationErrorCode = value;
                this.OnPropertyChanged("CertificateValidationErrorCode");
            }
        }

        /// <summary>
        /// Nothing is initialised here; the field initialisers above provide the starting values.
        /// </summary>
        public X509CertificationData() { }
    }
}
