/*
 * SOAP client for the VEM web service at a fixed URL, offering HelloWorld and LogUsage, each as a
 * blocking call and as a Begin/End pair. Every call names its web method and passes its arguments
 * as an object array to the base SoapHttpClientProtocol, which builds a document/literal wrapped
 * message in the tempuri.org namespace. The first element of the returned array is the method's
 * return value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace PocketEarth.com.ellaren.www {
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="VemSoap", Namespace="http://tempuri.org/")]
    public class Vem : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Vem() {
            // Callers can change Url before a call to reach another endpoint.
            this.Url = "http://www.ellaren.com/VEM/VEM.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorld", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HelloWorld() {
            object[] results = this.Invoke("HelloWorld", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginHelloWorld(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HelloWorld", new object[0], callback, asyncState);
        }
        
        /// <summary>
        /// Must be given the IAsyncResult returned by BeginHelloWorld, and it blocks until that
        /// call has finished.
        /// </summary>
        public string EndHelloWorld(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/LogUsage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool LogUsage(string primaryId, string secondaryId, string platform, string osVersion, string oem, string data) {
            // The arguments go out in this order, so it must match the service method's parameter
            // order.
            object[] results = this.Invoke("LogUsage", new object[] {
                        primaryId,
                        secondaryId,
                        platform,
                        osVersion,
                        oem,
                        data});
            // The cast throws if the reply's first value is not a bool.
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginLogUsage(string primaryId, string secondaryId, string platform, string osVersion, string oem, string data, System.AsyncCallback callback, object asyncState) {
            // Same argument order as LogUsage; callback runs once the reply arrives.
            return this.BeginInvoke("LogUsage", new object[] {
                        primaryId,
                        secondaryId,
                        platform,
                        osVersion,
                        oem,
                        data}, callback, asyncState);
        }
        
        /// <summary>
        /// Pairs with BeginLogUsage and returns the bool the service sent back.
        /// </summary>
        public bool EndLogUsage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
    }
}
