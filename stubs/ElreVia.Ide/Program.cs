// Stand-in for the host IDE's program: not the real one. It starts the main window with the sample
// project and opens the sample trace; "--batch WORDS..." runs one plug-in command by its batch words
// instead and ends.
using System;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Ide
{
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			using (var form = new Form())
			{
				// creates the UI thread's synchronization context before the engine captures it
			}
			int iBatch = Array.IndexOf(args, "--batch");
			using (var host = new Host(args))
			using (var mainForm = new MainForm(host) { Batch = iBatch >= 0 })
			{
				mainForm.OpenTrace();
				if (iBatch < 0)
				{
					Application.Run(mainForm);
					return 0;
				}
				try
				{
					mainForm.CreateControl();
					mainForm.RunBatch(args.Skip(iBatch + 1).ToArray());
					return 0;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e.Message);
					return 1;
				}
			}
		}
	}
}
