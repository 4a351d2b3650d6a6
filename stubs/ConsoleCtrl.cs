// Stand-in for the ConsoleCtrl helper that redir.Main uses: raises ControlEvent when the console
// is interrupted (Ctrl+C or Ctrl+Break), through Console.CancelKeyPress.
using System;

public class ConsoleCtrl
{
	public enum ConsoleEvent { CtrlC = 0, CtrlBreak = 1 }

	public delegate void ControlEventHandler(ConsoleEvent consoleEvent);

	public event ControlEventHandler ControlEvent;

	public ConsoleCtrl()
	{
		Console.CancelKeyPress += (sender, e) =>
		{
			e.Cancel = true;
			ControlEvent?.Invoke(e.SpecialKey == ConsoleSpecialKey.ControlBreak ? ConsoleEvent.CtrlBreak : ConsoleEvent.CtrlC);
		};
	}
}
