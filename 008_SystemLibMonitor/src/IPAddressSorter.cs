/*
 * Sorts device tree nodes by network address: each node's address text is parsed as an IP address
 * and the address bytes are compared from first to last, so lower addresses come first; nodes that
 * cannot be read count as equal.
 */
using System;
using System.Collections;					// For IComparer

namespace SystemLibMonitor
{
	/// <summary>
	/// IPアドレスを昇順にソートする。
	/// </summary>
	public class IPAddressSorter : IComparer
	{
		// 1  If x &gt; y
		// 0  If x = y
		// -1 If x &lt; y

		/// <summary>
		/// オブジェクトを比較する。
		/// </summary>
		/// <param name="x">比較対象オブジェクト</param>
		/// <param name="y">比較対象オブジェクト</param>
		/// <returns>比較結果</returns>
		public int Compare( Object x, Object y )
		{
			// A node that is not a DeviceTreeNode, or one whose address fails to parse, throws
			// here; the empty catch turns every such failure into 0.
			try
			{
				DeviceTreeNode nodeX = x as DeviceTreeNode;
				DeviceTreeNode nodeY = y as DeviceTreeNode;

				// IPアドレスを取得する。
				System.Net.IPAddress ipAddrX = System.Net.IPAddress.Parse(nodeX.INode.Address);
				System.Net.IPAddress ipAddrY = System.Net.IPAddress.Parse(nodeY.INode.Address);

				// IPアドレスを比較する。
				return IPCompare(ipAddrX, ipAddrY);
			}
			catch
			{}

			return 0;
		}


		/// <summary>
		/// IPアドレスを比較する。
		/// </summary>
		/// <param name="ip1">比較IPアドレス。</param>
		/// <param name="ip2">比較IPアドレス。</param>
		/// <returns></returns>
		/// <remarks>ついでにMACアドレス比較も必要だが、面倒なのでやめた。
		/// 番地1.2.3.4と1.2.3.4が無いので、IPアドレスの重複だけは無い。</remarks>
		private int IPCompare(System.Net.IPAddress ip1, System.Net.IPAddress ip2)
		{
			// IPアドレスの数値を取得する。
			byte[] byte_ip1 = ip1.GetAddressBytes();
			byte[] byte_ip2 = ip2.GetAddressBytes();

			for (int c = 0; c < 4; c++)
			{
				if (byte_ip1[c] != byte_ip2[c])
				{
					if (byte_ip1[c] > byte_ip2[c])
						return 1;
					else if (byte_ip1[c] < byte_ip2[c])
						return -1;
				}
			}

			// All four bytes are equal, so the addresses sort as a tie.
			return 0;
		}
	}
}
