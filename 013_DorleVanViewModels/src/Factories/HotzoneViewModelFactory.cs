/*
 * Builds the hotzone view model that fits a widget, picking the class from the widget's type
 * string. Every branch passes the same rectangle, page index, widget, icon type and the two
 * schedulers held by the factory. The view models' own optional service parameters are left out,
 * so each one fills them for itself. Several type strings share one class: "image" and
 * "image_clipping" both give an ImageHotzoneViewModel, and "url_intern", "url_extern" and
 * "youtube" all give a UrlHotzoneViewModel.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Reactive.Concurrency;

using DorleVan.Contracts.ViewModels;
using DorleVan.Contracts.ViewModels.Factories;
using DorleVan.Models.Editions.Widgets;
using DorleVan.ViewModels.Hotzones;

#endregion

namespace DorleVan.ViewModels.Factories
{
    public class HotzoneViewModelFactory : IHotzoneViewModelFactory
    {
        /// <summary>
        /// Given unchanged to every view model this factory creates, so all hotzones share one main
        /// scheduler.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Shared in the same way as the main scheduler, as the binding scheduler of every created
        /// hotzone.
        /// </summary>
        private readonly IScheduler _bindingScheduler;

        public HotzoneViewModelFactory(IScheduler mainScheduler, IScheduler bindingScheduler)
        {
            _mainScheduler = mainScheduler;
            _bindingScheduler = bindingScheduler;
        }

        public IHotzoneViewModel Create(RectangleF rect, int pagesIndex, Widget widget, string iconType)
        {
            // The match is exact and case-sensitive, so "Video" or "video " reaches the default
            // branch. A null Type also reaches the default branch, and a null widget throws before
            // the switch.
            switch (widget.Type)
            {
                case "deeplink":
                    return new DeeplinkHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "text":
                    return new TextHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "content":
                    return new ContentHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "image":
                case "image_clipping":
                    return new ImageHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "audio":
                case "video":
                    return new MediaHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "classic":
                case "gallery":
                    return new HtmlWidgetHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "page":
                    return new PageLinkHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "url_intern":
                case "url_extern":
                case "youtube":
                    return new UrlHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "email":
                    return new EmailHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "remote_image":
                    return new RemoteImageHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "remote_video_intern":
                case "remote_video_extern":
                    return new RemoteVideoHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                default:
                    // Any type string not listed here fails at creation time rather than giving a
                    // hotzone that does nothing.
                    throw new Exception("Unknown widget type: " + widget.Type);
            }
        }
    }
}
