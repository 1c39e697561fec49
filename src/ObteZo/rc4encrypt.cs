using System;
using System.Runtime;

namespace ObteZo
{
	/// <summary>
	/// This class allows RC4 encryption and decryption of a string
	/// using a password.
	/// </summary>
	internal class rc4encrypt
	{
		#region Variables (Properties) & class(es)
		#region PlainText
		protected string plaintext;

		/// <summary>
		/// This is the tplaintext text field. Ie. the text that will be
		/// encrypted when <see cref="EnDeCrypt"/> is called
		/// </summary>
		public string PlainText
		{
			get { return plaintext; }
			set { plaintext = value;}
		}
		#endregion

		#region Password
		protected string password;

		/// <summary>
		/// The password used for the encyption (or decryption)
		/// </summary>
		public string Password
		{
			get { return password; }
			set { password = value; }
		}
		#endregion

		protected int[] sbox = new int[256];
		protected int[] key = new int[256];
		#endregion

		#region Constructors
		#endregion

		#region Methods
		/// <summary>
		/// Initializes the RC4 class using a password.
		/// </summary>
		void RC4Initialize(string strPwd)
		{
			int temp;
			int i, a1 = strPwd.Length;
			char ch;
			for(i = 0; i <= 255; i++)
			{
				// The password repeats to fill 256 key entries; with length 3 the indices run
				// 0,1,2,0,1,2. An empty password makes this modulo throw DivideByZeroException.
				ch = Convert.ToChar(strPwd.Substring(i % a1, 1));
				key[i] = Asc(ch);
				sbox[i]= i;
			}
			int x = 0;
			for(i = 0; i <= 255; i++)
			{
				x = (x + sbox[i] + key[i]) % 256;
				temp = sbox[i];
				sbox[i] = sbox[x];
				sbox[x] = temp;
			}
		}
		
		/// <summary>
		/// Does both encryption and decryption of a string.
		/// </summary>
		public string EnDeCrypt()
		{
			int k, t, a1 = 0, a2 = 0, a3;
			int temp, cnvrt;
			string _strOut = "";

			// The key schedule is rebuilt on every call because the loop below permutes sbox; this
			// lets a second call with the same password on the output restore the input.
			RC4Initialize(this.password);
			
			for(a3 = 1; a3 <= plaintext.Length; a3++)
			{
				a1 = (a1 + 1) % 256;
				a2 = (a2 + sbox[a1]) % 256;
				temp = sbox[a1];
				sbox[a1] = sbox[a2];
				sbox[a2] = temp;
				t = sbox[(sbox[a1] + sbox[a2]) % 256];
				char ch1 = Convert.ToChar(plaintext.Substring(a3 -1, 1));
				cnvrt = Asc(ch1);
				// XOR with the keystream byte undoes itself, so one method both encrypts and
				// decrypts.
				k = cnvrt ^ t;
				_strOut = _strOut + Chr(k);
			}

			return _strOut;
		}

		/// <summary>
		/// Converts a character to its numeric value
		/// </summary>
		/// <param name="c">The character to be converted</param>
		/// <returns>The value of the character</returns>
		static int Asc(char c)
		{
			int retval = (int) c;
			// Characters below 0x80 keep their own code.
			if (retval >= 0x80)
			{
                byte[] bytes = new byte[2];
				if (System.Text.Encoding.GetEncoding(1252).GetBytes(new char[1] {c}, 0, 1, bytes, 0) == 1)
				{
					retval = bytes[0];
				}
				else
				{
					retval = bytes[0] << 0x10 | bytes[1];
				}
			}
			return retval;
		}

		/// <summary>
		/// Converts a numeric value to its string/character
		/// representation
		/// </summary>
		/// <param name="p_intByte">
		/// The byte to be converted to a character or string
		/// </param>
		/// <returns>
		/// The character or string
		/// </returns>
		private static string Chr(int p_intByte) 
		{
			if( p_intByte < 0 || p_intByte > 255 ) 
				throw new ArgumentOutOfRangeException(
					"p_intByte",p_intByte,
					"Must be between 1 and 255."
					);

			byte[] bytes = new byte[1] {(byte)p_intByte};
			// Code page 1252 maps each byte to a character that Asc turns back into the same byte.
			return System.Text.Encoding.GetEncoding(1252).GetString(bytes);
		}
		#endregion
	}
}
