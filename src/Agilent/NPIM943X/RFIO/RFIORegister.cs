/*
 * RegDef pairs an integer register identifier with the enum type whose members name that
 * register's bit fields.
 */
using System;

namespace Agilent.NPIM943X.RFIO
{
    class RFIOReg
    {
        public RFIOReg() { }
        
       
    }
    public struct RegDef
    {
       public int nameEnum;
       public Type BFenum;
       public RegDef(int nameEnum, Type bfEnumType)
       {
          this.nameEnum = nameEnum;
          this.BFenum = bfEnumType;
       }
    }

}
