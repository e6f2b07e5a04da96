/*
 * Win32 MapVirtualKey translation modes, nested in the NewLayer window class.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace ZaltaLix.Controls
{
	public partial class NewLayer : Window, IDisposable, IComponentConnector
	{
		public enum MapType : uint
		{
			MAPVK_VK_TO_VSC = 0u,
			MAPVK_VSC_TO_VK = 1u,
			MAPVK_VK_TO_CHAR = 2u,
			/// <summary>
			/// Like mode 1, but distinguishes left-hand and right-hand keys.
			/// </summary>
			MAPVK_VSC_TO_VK_EX = 3u
		}
	}
}
