/*
 * Base record whose integer ID stays -1 until assigned.
 */
using System.ComponentModel;

namespace DAL
{
    public class SQLBase
    {
        [Category("PRIMARYKEY"), Description("ID")]
        public int ID;

        public SQLBase()
        {
            ID = -1;
        }
    }
}
