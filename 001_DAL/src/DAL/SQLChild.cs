/*
 * Record adding a ParentID, -1 until set, to the base ID.
 */
using System.ComponentModel;

namespace DAL
{
    public class SQLChild : SQLBase
    {
        [Description("ParentID")]
        public int ParentID;

        public SQLChild()
        {
            ParentID = -1;
        }

       
       
    }
}
