/*
 * Turns a number into a Base64 MD5 digest of three KEYS entries, which are chosen by digits of the
 * number. The two-argument form first XORs its inputs. StringToAscii supplies the bytes that are
 * hashed.
 */
using System.Text;
using System;
using System.Linq;

public class SecretAlgorithm {
	public SecretAlgorithm() {
		
	}
	private static String[] KEYS = { "KEY_PLACEHOLDER_00", 
										"KEY_PLACEHOLDER_01", 
										"KEY_PLACEHOLDER_02", 
										"KEY_PLACEHOLDER_03", 
										"KEY_PLACEHOLDER_04", 
										"KEY_PLACEHOLDER_05", 
										"KEY_PLACEHOLDER_06", 
										"KEY_PLACEHOLDER_07", 
										"KEY_PLACEHOLDER_08", 
										"KEY_PLACEHOLDER_09", 
										"KEY_PLACEHOLDER_10" };
	
	public string evaluate(long value1, long value2) {
		return evaluate(value1^value2);
	}

	/// <summary>
	/// Example: 1234567890 gives x=1, y=5 (an odd x adds nothing), z=6 and k=0. Then j0=2, j1=7 and
	/// j2=1, and the remainders 0, 2 and 0 pick KEYS[0], KEYS[2] and KEYS[0]. A negative value puts
	/// '-' first, and int.Parse then throws.
	/// </summary>
	public string evaluate(long valueIn) {
		long wchain = valueIn;
		// D10 pads to at least ten digits, so each digit index below, which is at most 9, stays
		// inside the string, and every n stays in 0..9.
		string value = wchain.ToString ("D10");
		
		int valueLength = value.Length;
		int x = int.Parse (value.Substring (0, 1));
		int y = valueLength / 2 + ((valueLength % 2 == 0 && x%2 == 0) ? 1 : 0);
		int z = int.Parse (value.Substring (y, 1));
		int k = int.Parse (value.Substring (valueLength - 1, 1));
		int j0 = int.Parse (value.Substring (x, 1));
		int j1 = int.Parse (value.Substring (z, 1));
		int j2 = int.Parse (value.Substring (k, 1));
		
		/* IMPORTANTE -> ORDEN CORRECTO */
		int n0 = (int) (wchain % (j0 + 1));
		int n1 = (int) (wchain % (j1 + 1));
		int n2 = (int) (wchain % (j2 + 1));
		
		StringBuilder sb = new StringBuilder();
		
		sb.Append(KEYS[n0]);
		sb.Append(KEYS[n1]);
		sb.Append(KEYS[n2]);
		
		var b = StringToAscii (sb.ToString());
		byte[] sig = MD5Core.GetHash(b);
		string result = System.Convert.ToBase64String(sig);
		return result;
	}
	

	/// <summary>
	/// Maps each char to one byte, and anything above 0x7F becomes '?', so the output length equals
	/// the string length.
	/// </summary>
	public static byte[] StringToAscii (string s)
	{
		byte[] retval = new byte[s.Length];
		for (int ix = 0; ix < s.Length; ++ix) {
			char ch = s[ix];
			if (ch <= 0x7f) {
				retval[ix] = (byte)ch;
			} else {
				retval[ix] = (byte) '?';
			}
		}
		return retval;
	}
}
