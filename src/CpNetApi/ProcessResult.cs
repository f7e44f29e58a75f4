/*
 * Holds the exit status, standard output and standard error that GetProcessResult reads from a
 * PacketParser, in that order: one int, then two strings.
 */
using System;

namespace CpNetApi
{
	public class ProcessResult
	{
		private string _stdout;
		private string _stderr;
		private int _status;
		private string _lasterror;

		public string Stdout { get { return(_stdout); } }
		public string Stderr { get { return (_stderr); } }
		public int Status { get { return (_status); } }
		public string ErrorMessage { get { return (_lasterror); } set { _lasterror = value; } }

		public ProcessResult(string errormsg = "")
		{
			_lasterror = errormsg;
		}

		public int GetProcessResult(PacketParser parser)
		{
			if (parser == null)
			{
				_status = -1;
				_lasterror = "GetProcessResult: PacketParser is null.";
				cputilities.Log(_lasterror);
				return(_status);
			}
			try
			{
				_status = parser.get_int();
				_stdout = parser.get_string();
				_stderr = parser.get_string();
			}
			catch (Exception ex)
			{
				// On a read failure this returns -1, while Status keeps any value already read.
				_lasterror = "GetProcessResult: Exception thrown: " + ex.Message;
				cputilities.Log(_lasterror);
				return (-1);
			}
			return (_status);
		}

	}
}
