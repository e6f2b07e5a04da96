/*
 * Contract for objects that can be switched into an unlicensed state by one parameterless call.
 */
using System.Windows.Controls;

namespace ZaltaLix.Controls
{
	public interface IRPSSetAsUnlicensed
	{
		void SetAsUnlicensed();
	}
}
