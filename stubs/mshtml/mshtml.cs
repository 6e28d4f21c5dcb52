// Stand-in for the mshtml COM interop assembly (Internet Explorer's HTML document object model,
// Microsoft.mshtml.dll), which no package registry serves. Only the members the browser helper
// (051) calls; the documents come from Internet Explorer, the helper's host, and nothing here
// implements them.
using System.Collections;

namespace mshtml
{
    public interface HTMLDocument
    {
        string readyState { get; }
        IHTMLElement body { get; }
        IHTMLWindow2 parentWindow { get; }
    }

    public interface DispHTMLDocument
    {
        IHTMLElementCollection getElementsByTagName(string v);
        IHTMLElementCollection getElementsByName(string v);
        IHTMLElement getElementById(string v);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLElement
    {
        object document { get; }
        object getAttribute(string strAttributeName, int lFlags);
        void insertAdjacentHTML(string where, string html);
    }

    public interface IHTMLInputElement
    {
        string type { get; }
        string name { get; }
        string value { get; set; }
        bool @checked { get; set; }
        IHTMLFormElement form { get; }
    }

    public interface IHTMLFormElement
    {
        string action { get; set; }
        void submit();
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }
}
