/*
 * Bundles everything one OESIS_InvokeMethod call needs: product id and version, security interface
 * id, method id, input and output payloads, and the COM invocation-arguments object.
 * OesisManager.OesisDoInvoke copies these values into locals, passes them by ref to the core, and
 * on success writes the returned payload back into OutParam.
 */
using OESISComLib;

namespace GenOpswatAdapter
{
    public class InvokeParam
    {
        private object _inParam;
        private object _outParam;
        private typeInvocationArgsCom _pinvocationArguments;

        public InvokeParam()
        {            
            // Each instance gets its own fresh invocation-arguments object, so two InvokeParam
            // objects share one only if the setter assigns it.
            _pinvocationArguments = new typeInvocationArgsCom();
        }

        public InvokeParam(OESISProduct product, int interfaceId, int methodId, object inParam)
            : this()
        {
            this.SoftwareProductid = product.ProductID;
            this.ProductVersion = product.ProductVersion;
            this.SecurityInterfaceid = interfaceId;
            this.MethodId = methodId;
            this.InParam = inParam;
            // OutParam starts as an empty placeholder object and is replaced only after a
            // successful invoke.
            this.OutParam = new object();
        }

        public InvokeParam(OESISProduct product, int interfaceId, int methodId)
            : this(product, interfaceId, methodId, new object())
        { }

        public int SoftwareProductid { get; set; }

        public int SecurityInterfaceid { get; set; }

        public int MethodId { get; set; }

        public string ProductVersion { get; set; }

        public object InParam
        {
            get
            {
                return _inParam;
            }

            set
            {
                _inParam = value;
            }
        }

        public object OutParam
        {
            get
            {
                return _outParam;
            }

            set
            {
                _outParam = value;
            }
        }

        public typeInvocationArgsCom PinvocationArguments
        {
            get
            {
                return _pinvocationArguments;
            }

            set
            {
                _pinvocationArguments = value;
            }
        }
    }
}
