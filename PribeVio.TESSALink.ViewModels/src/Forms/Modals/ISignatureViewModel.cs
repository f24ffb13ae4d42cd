/*
 * Signature contract: the Attachment, the raw image bytes and the file name are settable, and
 * OnSignatureReady carries no data.
 */
using System;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.ViewModels.Forms.Modals
{
    public interface ISignatureViewModel
    {
        event Action OnSignatureReady;

        string FileName { get; set; }
        Attachment Signature { get; set; }
        byte[] SignatureImage { get; set; }

        void Load();
    }
}
