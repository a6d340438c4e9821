/*
 * Purchase check for the in-app billing plugin. VerifyPurchase runs each of the three stored
 * strings through InAppBillingSecurity.TransformString with 1, 2 and 3 as the second argument, and
 * joins the results in that order. It passes the joined text, the signed data and the signature to
 * InAppBillingSecurity.VerifyPurchase. productId and transactionId are ignored, and the result is
 * returned as a completed task.
 */
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.InAppBillingImplementation;

namespace WorkingHours
{
    public class Verify : IInAppBillingVerifyPurchase 
    {
		const string key1 = "LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@wg8tl{f4240n[NePNDHrYnrYj{NHHpqy8UULhlUg.FV1f.9*ukhOkQBPb2JRem@NmJY1FFLdJV{YhEkkdNgD[Yl";
		const string key2 = "0q3X5ZvX4ff5EUcvjFVTxZuE:XVaF;2fLTEdAr0rzAOWw;U@mdg2rHC7S[fTJS@)JcLRq)i[o-WTZzQETnirewhpED:uh{nARoa5up0:f5gTqFgjA2CvpFr007SzZkhURSr";
		const string key3 = "Y3Vw{fnvTvsRI3obVNJIoqs;`HDAY(zqY6a0BezM`a;K(2oDk7;I2(u{hVrohbH(VzQ3rA;wnqWLpajI@fges3w1WHs2(G(GROu63Nza@vKQBSF1`q0GFAkvJt[RJGBRBA";

		public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
			var k1 = InAppBillingSecurity.TransformString(key1, 1);
			var k2 = InAppBillingSecurity.TransformString(key2, 2);
			var k3 = InAppBillingSecurity.TransformString(key3, 3);
			return Task.FromResult(InAppBillingSecurity.VerifyPurchase(k1 + k2 + k3, signedData, signature));
        }
    }
}
