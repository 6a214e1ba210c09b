/*
 * Calls a remote SOAP web service with three operations: UpdateInformation sends a sender id and a
 * text and returns a string, GetAllInformations returns a DataSet, and ClearAllInformations
 * returns nothing. Each operation has a blocking method and a Begin/End pair, and the End call
 * must receive the IAsyncResult from its matching Begin. Results come back as an object array
 * whose first element is cast to the declared return type.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace ValnoRa.DiLand.fitserver {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="DiLandServiceSoap", Namespace="http://tempuri.org/")]
    public class DiLandService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public DiLandService() {
            // The endpoint is fixed at construction; callers can replace Url before the first call
            // to target another server.
            this.Url = "http://services.example/DiLandService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UpdateInformation", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UpdateInformation(string senderId, string informations) {
            // Arguments go in the order the service expects: sender id first, then the text.
            object[] results = this.Invoke("UpdateInformation", new object[] {
                        senderId,
                        informations});
            // A non-null result that is not a string makes this cast throw InvalidCastException.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateInformation(string senderId, string informations, System.AsyncCallback callback, object asyncState) {
            // Returns immediately; the string answer is only available through
            // EndUpdateInformation.
            return this.BeginInvoke("UpdateInformation", new object[] {
                        senderId,
                        informations}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndUpdateInformation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAllInformations", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet GetAllInformations() {
            // The operation takes no arguments, so an empty array is sent.
            object[] results = this.Invoke("GetAllInformations", new object[0]);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAllInformations(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAllInformations", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public System.Data.DataSet EndGetAllInformations(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ClearAllInformations", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ClearAllInformations() {
            // The response carries no value, so the results of Invoke are ignored.
            this.Invoke("ClearAllInformations", new object[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginClearAllInformations(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ClearAllInformations", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public void EndClearAllInformations(System.IAsyncResult asyncResult) {
            // Still needed to complete the call and to surface any fault raised by the service.
            this.EndInvoke(asyncResult);
        }
    }
}
