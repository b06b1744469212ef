/*
 * Abstract FrameLayout base for tree menu cells, which subclasses fill in to show one data item
 * and its relation value. The constructors only forward to FrameLayout, covering creation from
 * code, from XML attributes with optional styles, and from an existing Java handle.
 */
global using TreeMenuView.Shared.Models;
using System;
using System.Reactive.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TreeMenuView.Android;

public abstract class TreeMenuCell<TData>
    : FrameLayout, ITreeMenuCell<TData> where TData : ITreeMenuLeafData<TData>
{
    protected TreeMenuCell(
        nint javaReference,
        JniHandleOwnership transfer)
        : base(javaReference, transfer)
    {
    }

    protected TreeMenuCell(Context context) : base(context)
    {
    }
    protected TreeMenuCell(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    protected TreeMenuCell(Context context, IAttributeSet attrs, int defStyleAttr)
        : base(context, attrs, defStyleAttr)
    {
    }

    protected TreeMenuCell(
        Context           context,
        IAttributeSet?    attrs,
        int               defStyleAttr,
        int               defStyleRes)
        : base(context, attrs, defStyleAttr, defStyleRes)
    {
    }
    
    /// <summary>
    /// Write-only, so each subclass decides how assigning data updates its view.
    /// </summary>
    public abstract TData Data { set; }

    public abstract ItemRelation Relation { set; }
}
