// Stand-in for the host IDE's printing contracts: not the real one. It holds only the members the Trace
// plug-in calls.
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Printing
{
	public enum PrintType
	{
		/// <summary>Printing the object itself.</summary>
		File,
		/// <summary>Printing the project documentation.</summary>
		Documentation
	}

	/// <summary>An object the host can print.</summary>
	public interface IPrintableEx
	{
		/// <summary>A new painter that prints the view page by page.</summary>
		IPrintPainterEx CreatePrintPainterEx();
	}

	public interface IPrintContext
	{
		Graphics Graphics { get; }

		/// <summary>The printable area of the current page.</summary>
		Rectangle ThisPageRect { get; }
	}

	public interface IPrintContext2 : IPrintContext
	{
		PrintType TypeOfPrint { get; }
	}

	/// <summary>Paints an object page by page.</summary>
	public interface IPrintPainterEx
	{
		/// <summary>Prints the next page; returns true while more pages follow.</summary>
		bool PrintPage(IPrintContext ctx, out int nConsumedHeight);
	}

	/// <summary>The state of one page handed to a print painter.</summary>
	public class PrintContext : IPrintContext2
	{
		public PrintContext()
		{
		}

		public PrintContext(Graphics graphics, Rectangle thisPageRect, PrintType typeOfPrint)
		{
			Graphics = graphics;
			ThisPageRect = thisPageRect;
			TypeOfPrint = typeOfPrint;
		}

		public Graphics Graphics { get; set; }

		public Rectangle ThisPageRect { get; set; }

		public PrintType TypeOfPrint { get; set; }
	}
}
