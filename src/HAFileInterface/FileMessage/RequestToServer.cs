namespace HAUtility.HAFileInterface.FileMessage
{
    public class RequestToServer
    {
        public ulong ID { get; set; }
        public FileRequestType RequestType { get; set; }
        // Set for CHGPWD: the new password encrypted with AES256Cipher.
        public string EncryptedPassword { get; set; }
    }
}
