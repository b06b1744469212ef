/*
 * Adapts a MediaPlayer to the interface that Android's MediaController uses to drive playback.
 * With a null player, the position, duration and playing state read 0 or false and every command
 * does nothing. Buffer percentage and audio session are always reported as 0, and pausing and
 * seeking both ways are always allowed.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Widget;
using Java.Lang;

namespace DorleVan.UI.Android.Controls;

public class MediaPlayerControl: Java.Lang.Object, MediaController.IMediaPlayerControl
{
	private MediaPlayer? _mediaPlayer;
	
	public MediaPlayerControl(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)
	{
	}

	public MediaPlayerControl(MediaPlayer? mediaPlayer)
	{
		_mediaPlayer = mediaPlayer;
	}

	/// <summary>
	/// A value of 0 here is not a real session id.
	/// </summary>
	public int AudioSessionId => 0;

	public int BufferPercentage => 0;

	public int CurrentPosition => _mediaPlayer?.CurrentPosition ?? 0;

	public int Duration => _mediaPlayer?.Duration ?? 0;

	public bool IsPlaying => _mediaPlayer?.IsPlaying == true;

	public bool CanPause()
	{
		return true;
	}

	public bool CanSeekBackward()
	{
		return true;
	}

	public bool CanSeekForward()
	{
		return true;
	}

	public void Pause()
	{
		_mediaPlayer?.Pause();
	}

	public void SeekTo(int pos)
	{
		_mediaPlayer?.SeekTo(pos);
	}

	public void Start()
	{
		_mediaPlayer?.Start();
	}
}
