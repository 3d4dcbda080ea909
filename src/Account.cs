/*
 * Holds one account's mail address and numeric user sequence as a plain mutable data object, with
 * getters and setters that store values as given and no validation.
 */
namespace LumitesterSC
{
    class Account
    {
        private string mMailAddress;
        private int mUserSeq;

        //メールアドレス
        public string MailAddress
        {
            get
            {
                return this.mMailAddress;
            }
            set
            {
                this.mMailAddress = value;
            }
        }

        //ID
        public int UserSeq
        {
            get
            {
                return this.mUserSeq;
            }
            set
            {
                this.mUserSeq = value;
            }
        }
    }
}
