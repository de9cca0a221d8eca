/*
 * Runs the whole removal through the RemoveGAC constructor and returns 0 when nothing failed, or
 * -1 when a removal failed or an exception escaped.
 */
using System;
using System.EnterpriseServices;

namespace GacRemove {
    class Program {
        private const int R_Success =  0;
        private const int R_Failure = -1;

        static int Main(string[] args) {
            try {
                RemoveGAC gac = new RemoveGAC();
                if(gac.FailedCnt > 0)
                    return R_Failure;
            }
            catch(Exception) {
                return R_Failure;
            }
            return R_Success;
        }
    }
}
