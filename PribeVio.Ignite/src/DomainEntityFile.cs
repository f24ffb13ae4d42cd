using System.IO;

namespace PribeVio.Ignite
{
    /// <summary>
    /// A domain object that represents a file that has been uploaded. 
    /// </summary>
    public abstract class DomainEntityFile : DomainEntity
    {
        /// <summary>
        /// Gets or sets the byte array of the the file.
        /// </summary>
        public byte[] Contents{ get; set; }

        /// <summary>
        /// Gets or sets the file contents from a stream.
        /// </summary>
        public Stream ContentStream { get; set; }
    }
}
