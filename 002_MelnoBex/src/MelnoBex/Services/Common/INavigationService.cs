/*
 * Declares one call that pushes a page, chosen by name, optionally animated.
 */
using System.Threading.Tasks;

namespace MelnoBex.Services.Common
{
    public interface INavigationService
    {
        Task NavigateAsync(string pageName, bool animated);
    }
}
