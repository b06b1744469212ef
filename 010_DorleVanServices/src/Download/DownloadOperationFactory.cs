/*
 * Factory delegates that create download operations, one of them taking DownloadArgs for an
 * edition download.
 */
using DorleVan.Contracts.Services.Download;
using DorleVan.Models.Download;

namespace DorleVan.Services.Download
{
    public delegate IDownloadEditionOperation DownloadEditionOperationFactory(DownloadArgs downloadArgs);

    public delegate IDownloadOperation DownloadOperationFactory();
}
