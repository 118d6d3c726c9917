using System;
using System.Runtime.Serialization.Formatters.Binary;
using STM.Enums;

namespace STM
{
    class Misc
    {
        public static void Serialize(object a_InData, ref byte[] a_OutData, ref int a_OutLen)
        {
            BinaryFormatter bf = new BinaryFormatter();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            a_OutLen = 0;

            bf.Serialize(ms, a_InData);

            int l_iLen = (int)ms.Position;
            a_OutLen = l_iLen;
            byte[] l_bResult = new byte[l_iLen];

            byte[] l_pData = ms.GetBuffer();
            for (int i = 0; i < a_OutLen; ++i)
            {
                l_bResult[i] = l_pData[i];
            }
            a_OutData = l_bResult;            
        }

        public static byte[] Serialize(object a_InData, ref int a_OutLen)
        {
            byte[] l_bResult = null;
            Serialize(a_InData, ref l_bResult, ref a_OutLen);
            return l_bResult;
        }

        public static object Deserialize(byte[] a_InData)
        {
            if(a_InData == null)
            {
                return null;
            }

            BinaryFormatter bf = new BinaryFormatter();
            System.IO.MemoryStream ms = new System.IO.MemoryStream(a_InData);
            ms.Position = 0;

            return bf.Deserialize(ms);
        }

        public static int UserTypeToOrder(UserType t)
        {
            switch (t)
            {
                case UserType.Operator:
                    {
                        return 0;
                    }
                case UserType.Admin:
                    {
                        return 3;
                    }
                case UserType.Supervisor:
                    {
                        return 4;
                    }
                case UserType.Commissioner:
                    {
                        return 5;
                    }
                case UserType.Engineer:
                    {
                        return 2;
                    }
                case UserType.ChangeManag:
                    {
                        return 1;
                    }
                default:
                    {
                        throw new Exception("Unknown user type!");
                    }
            }
        }
    }
}
