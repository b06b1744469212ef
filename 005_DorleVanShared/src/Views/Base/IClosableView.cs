/*
 * Views that close asynchronously, animated unless told otherwise.
 */
using System.Threading.Tasks;

namespace DorleVan.Shared.Views.Base
{
    public interface IClosableView
    {
        Task CloseViewAsync(bool isAnimated = true);
    }
}
