// Stand-in for the Welririx framework (the host): the handler that a search window returns to.
namespace Welririx.UI.Web.Events
{
    using Welririx.Core;

    public delegate Result SearchReturnHandler(params object[] args);
}
