/*
 * Opens a prefilled new-message window of the default mail program through Simple MAPI.
 * AddRecipientTo and AddAttachment collect entries in lists. SendMailPopup copies those lists into
 * unmanaged arrays, points a MapiMessage at them and calls MAPISendMail with the dialog and logon
 * flags. A finally block frees the arrays even when the call throws. The lists are never cleared,
 * so a second SendMailPopup on the same object includes all earlier recipients and attachments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MKB2.src.helper
{
	/// <summary>
	/// Opens the mail program's new-message window through Windows' Simple MAPI (MAPI32.DLL).
	/// </summary>
	public class MAPI
	{
		private const int MAPI_LOGON_UI = 0x00000001;
		private const int MAPI_DIALOG = 0x00000008;
		private const int MAPI_TO = 1;
		private const int SUCCESS_SUCCESS = 0;
		/// <summary>
		/// Result of the user closing the message window without sending; it is not treated as an
		/// error.
		/// </summary>
		private const int MAPI_USER_ABORT = 1;

		private List<MapiRecipDesc> myRecipients = new List<MapiRecipDesc>();
		private List<MapiFileDesc> myAttachments = new List<MapiFileDesc>();

		public void AddAttachment(string fileName)
		{
			// position -1: the attachment is not placed inside the message text
			myAttachments.Add(new MapiFileDesc { position = -1, path = fileName });
		}

		public void AddRecipientTo(string email)
		{
			// The address is given in Simple MAPI's type:address form, next to the plain name.
			myRecipients.Add(new MapiRecipDesc { recipClass = MAPI_TO, name = email, address = "SMTP:" + email });
		}

		/// <summary>
		/// Shows the new message in the mail program, which logs on first if needed; the user sends
		/// it there. Throws when the mail program reports an error other than the user cancelling.
		/// </summary>
		public void SendMailPopup(string subject, string body)
		{
			MapiMessage message = new MapiMessage
			{
				subject = subject,
				noteText = body,
				recipCount = myRecipients.Count,
				recips = ToUnmanagedArray(myRecipients),
				fileCount = myAttachments.Count,
				files = ToUnmanagedArray(myAttachments),
			};

			try
			{
				// A zero session makes MAPI use a temporary session, and a zero window handle
				// gives the dialog no parent window.
				int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_DIALOG | MAPI_LOGON_UI, 0);
				if (error != SUCCESS_SUCCESS && error != MAPI_USER_ABORT)
				{
					throw new Exception("MAPISendMail failed with error " + error);
				}
			}
			finally
			{
				FreeUnmanagedArray<MapiRecipDesc>(message.recips, message.recipCount);
				FreeUnmanagedArray<MapiFileDesc>(message.files, message.fileCount);
			}
		}

		private static IntPtr ToUnmanagedArray<T>(List<T> items)
		{
			int size = Marshal.SizeOf(typeof(T));
			// One block holding items.Count structures back to back; item i starts at i × size
			// bytes.
			IntPtr array = Marshal.AllocHGlobal(size * items.Count);
			for (int i = 0; i < items.Count; i++)
			{
				// false because the memory is fresh and holds no structures to free. The strings
				// are marshalled as ANSI into unmanaged memory that DestroyStructure releases
				// later.
				Marshal.StructureToPtr(items[i], array + i * size, false);
			}
			return array;
		}

		private static void FreeUnmanagedArray<T>(IntPtr array, int count)
		{
			int size = Marshal.SizeOf(typeof(T));
			for (int i = 0; i < count; i++)
			{
				// Frees the ANSI strings held by each structure before the block itself; freeing
				// only the block would leave those strings allocated.
				Marshal.DestroyStructure(array + i * size, typeof(T));
			}
			Marshal.FreeHGlobal(array);
		}

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
		private static extern int MAPISendMail(IntPtr session, IntPtr uiParam, MapiMessage message, int flags, int reserved);

		/// <summary>
		/// A class with sequential layout reaches MAPISendMail as a pointer; the field order and
		/// types must match Simple MAPI's MapiMessage.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private class MapiMessage
		{
			public int reserved;
			public string subject;
			public string noteText;
			public string messageType;
			public string dateReceived;
			public string conversationID;
			public int flags;
			public IntPtr originator;
			public int recipCount;
			public IntPtr recips;
			public int fileCount;
			public IntPtr files;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiRecipDesc
		{
			public int reserved;
			public int recipClass;
			public string name;
			public string address;
			public int eIDSize;
			public IntPtr entryID;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct MapiFileDesc
		{
			public int reserved;
			public int flags;
			public int position;
			public string path;
			public string name;
			public IntPtr type;
		}
	}
}
