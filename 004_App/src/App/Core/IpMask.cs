using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using System.Net;

namespace App.Core
{
    public class IpMask
    {
        byte[] address_bytes; byte[] mask_bytes; byte[] network_address_bytes;
        bool AllowAllIPv4Mask = false;

        const string EX_PARSING = "Input cannot be parsed as an IP mask";
        
        IpMask(byte[] iP_addr_bytes, byte[] IP_mask)
        {
            setInternals(iP_addr_bytes, IP_mask);
        }
        public IpMask(IPAddress iP_addr, int maskLength) : this(iP_addr.GetAddressBytes(), maskLength)
        {
        }

        public IpMask(byte[] iP_addr_bytes, int maskLength)
        {
            if (maskLength > iP_addr_bytes.Length * 8)
            {
                throw new ArgumentException(Messages.K());
            }
            if (maskLength < 0)
            {
                throw new ArgumentException(Messages.K());
            }
            byte[] IP_mask = new byte[iP_addr_bytes.Length];
            for (int i = 0; i < maskLength; i++)
            {
                IP_mask[i / 8] |= (byte)(128 >> (i % 8));
            }

            setInternals(iP_addr_bytes, IP_mask);

        }

        void setInternals(byte[] iP_addr_bytes, byte[] IP_mask)
        {
            this.address_bytes = iP_addr_bytes;
            this.mask_bytes = IP_mask;
            this.network_address_bytes = doBitwiseAnd(this.mask_bytes, this.address_bytes);
        }

        IpMask()
        {
            this.AllowAllIPv4Mask = true;
        }

        public static IEnumerable<IPAddress> EnumerateAddresses(IPAddress iP_addr, int maskLength)
        {            
            byte[] IP_addr_bytes = iP_addr.GetAddressBytes();
            BitArray IP_addr_bits = new BitArray(IP_addr_bytes);


            // set the host bits to 0 in the start IP address as preparation for generating all host IP addresses below
            for (int i = 1; i <= maskLength; i++)
                IP_addr_bits[IP_addr_bits.Length - i] = false;


            double hostIPcount = Math.Pow(2, maskLength);

            // perform operation
            byte[] startIPAddressBytes = new byte[IP_addr_bytes.Length];
            IP_addr_bits.CopyTo(startIPAddressBytes, 0);
            startIPAddressBytes = startIPAddressBytes.Reverse().Concat(new byte[] { 0}).ToArray();
            BigInteger nextIPadressNumber = new BigInteger(startIPAddressBytes);

            for (int i = 0; i < hostIPcount; i++)
            {
                byte[] val = nextIPadressNumber.ToByteArray().Reverse().SkipWhile(x => x == 0).ToArray();
                
                var nextIP = new IPAddress(val);
                nextIPadressNumber++;
                yield return nextIP;
            }

        }


        public bool Contains(IPAddress iP_addr)
        {
            if (AllowAllIPv4Mask)
            {
                return true;
            }
            byte[] iP_addr_bytes = iP_addr.GetAddressBytes();
            if (iP_addr_bytes.Length != address_bytes.Length)
            {
                return false;
            }
            byte[] network_address_bytes = doBitwiseAnd(mask_bytes, iP_addr_bytes);
            bool isInRange = Compare(this.network_address_bytes, network_address_bytes);



            return isInRange;
        }
        public void AdjustToAddress(IPAddress newLower)
        {
            byte[] newLowerBytes = newLower.GetAddressBytes();
            if (newLowerBytes.Length != address_bytes.Length)
            {
                throw new Exception(Messages.k());
            }
            byte[] newNetworkAddressBytes = doBitwiseAnd(mask_bytes, newLowerBytes);

            // remove node bits from the mask
            for (int i = 0; i < newNetworkAddressBytes.Length; i++)
            {
                if (newNetworkAddressBytes[i] != this.network_address_bytes[i])
                {
                    this.mask_bytes[i] = (byte)(this.network_address_bytes[i] & newLowerBytes[i]);
                }
            }
            this.network_address_bytes = doBitwiseAnd(mask_bytes, address_bytes);
        }

        public bool EqualsMask(IpMask iP_network)
        {
            return this.Equals(iP_network);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            string something = string.Empty;
            if (obj is IpMask) { something = (obj as IpMask).ToString(); }
            else if (obj is string) { something = (obj as string); }
            else { return false; }
            return this.ToString().Equals(something.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        public override string ToString()
        {
            string maskString = Messages.L();
            if (!(this.AllowAllIPv4Mask))
            {
                int maskLen = 0;
                bool setZero = false;
                for (int i = 0; i < (mask_bytes.Length * 8); i++)
                {
                    if ((mask_bytes[i / 8] & (128 >> (i % 8))) != 0)
                    {
                        maskLen++;
                        if (setZero) { maskLen = -1; break; } //invalid mask
                    }
                    else { setZero = true; }
                }


                maskString = new IPAddress(this.address_bytes).ToString() + Messages.l() + (maskLen >= 0 ? maskLen.ToString() : new IPAddress(this.mask_bytes).ToString());
            }
            return maskString;
        }
        static byte[] doBitwiseAnd(byte[] bytes1, byte[] bytes2)
        {
            byte[] result = new byte[bytes1.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(bytes1[i] & bytes2[i]);
            }
            return result;
        }
        static bool Compare(byte[] bytes1, byte[] bytes2)
        {
            if (bytes1.Length != bytes2.Length)
            {
                return false;
            }
            for (int i = 0; i < bytes1.Length; i++)
            {
                if (bytes1[i] != bytes2[i])
                {
                    return false;
                }
            }
            return true;
        }
        public static IpMask Parse(string iP_mask)
        {
            if (iP_mask.Trim().ToLowerInvariant() == Messages.M()) {
                return new IpMask
                {
                    AllowAllIPv4Mask = true
                };
            }
            string[] parts = iP_mask.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 2) { parts = new string[] { parts[0], Messages.m() }; }

            IPAddress address;
            if (!IPAddress.TryParse(parts[0].Trim(), out address))
            {
                throw new ArgumentException(Messages.K());
            }
            int maskLength;
            if (Int32.TryParse(parts[1], out maskLength))
            {
                return new IpMask(address, maskLength);
            }
            else
            {
                IPAddress mask;
                if (IPAddress.TryParse(parts[1], out mask))
                {
                    byte[] iP_addr_bytes = address.GetAddressBytes();
                    byte[] IP_mask = mask.GetAddressBytes();
                    if (IP_mask.Length == iP_addr_bytes.Length)
                    {
                        return new IpMask(iP_addr_bytes, IP_mask);
                    }
                }
            }
            throw new ArgumentException(Messages.K());
        }

        public static bool TryParse(string iP_mask, out IpMask iP_network)
        {
            try
            {
                iP_network = Parse(iP_mask);
                return true;
            }
            catch (Exception)
            {
                iP_network = null;
                return false;
            }
        }
        public static bool SameNetwork(IPAddress address1, IPAddress address2)   //for ipv4 only; for ipv6 deeper thoughts are required
        {
            var addressBytes1                = address1.GetAddressBytes();
            var addressBytes2 = address2.GetAddressBytes();
            int prefixLength = 0;
            for (int i = 0; i < addressBytes1.Length; ++i)
            {
                if (addressBytes1[i] != addressBytes2[i])
                {
                    int b = addressBytes1[i] ^ addressBytes2[i];
                    while (b > 0)
                    {
                        b >>= 1;
                        ++prefixLength;
                    }
                    break;
                }
                else
                {
                    prefixLength += 8;
                }
            }

            var maskAdd = int.MaxValue << (32 - prefixLength);
            int mask = BitConverter.ToInt32(addressBytes1, 0) & maskAdd;
            int masked = BitConverter.ToInt32(addressBytes2, 0) & maskAdd;

            return mask == masked;
        }
    }
}
