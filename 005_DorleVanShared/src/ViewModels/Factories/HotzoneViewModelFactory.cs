/*
 * Maps a widget's type string to the matching hotzone view model and passes the same rectangle,
 * page index, widget, icon type and both schedulers to each one. Several type strings share one
 * view model, for example "audio" and "video" both produce a media hotzone. The factory holds no
 * per-call state, so each call builds a new, independent view model.
 */
using System.Drawing;
using System.Reactive.Concurrency;
using DorleVan.Shared.Models.Editions.Widgets;
using DorleVan.Shared.ViewModels;
using DorleVan.Shared.ViewModels.Hotzones;
using System;

namespace DorleVan.Shared.ViewModels.Factories {
    public class HotzoneViewModelFactory : IHotzoneViewModelFactory {
        /// <summary>
        /// Main scheduler handed to every created hotzone, whose command delivers its output on it.
        /// </summary>
        private readonly IScheduler _mainScheduler;
        /// <summary>
        /// Binding scheduler handed to every created hotzone and passed on to the view model base
        /// class.
        /// </summary>
        private readonly IScheduler _bindingScheduler;

        public HotzoneViewModelFactory(IScheduler mainScheduler, IScheduler bindingScheduler) {
            _mainScheduler = mainScheduler;
            _bindingScheduler = bindingScheduler;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on widget.Type, so "Video" or "video " falls to the
        /// default branch. The widget must be non-null, since its Type is read before any branch.
        /// </summary>
        public IHotzoneViewModel Create(RectangleF rect, int pagesIndex, Widget widget, string iconType) {
            switch (widget.Type) {
                case "deeplink":
                    return new DeeplinkHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "text":
                    return new TextHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "content":
                    return new ContentHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "image":
                // Plain and clipped images get the same view model and produce the same image
                // signal.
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
                case "youtube":
                // YouTube, internal and external URLs all produce the same URL signal.
                case "url_intern":
                case "url_extern":
                    return new UrlHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "email":
                    return new EmailHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "remote_image":
                    return new RemoteImageHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                case "remote_video_intern":
                case "remote_video_extern":
                    return new RemoteVideoHotzoneViewModel(rect, pagesIndex, widget, iconType, _mainScheduler, _bindingScheduler);
                // Any type not listed, including null, throws instead of returning a hotzone, so
                // callers must handle the exception or filter widgets first.
                default:
                    throw new Exception($"Unknown widget type: {widget.Type}");
            }
        }
    }
}
