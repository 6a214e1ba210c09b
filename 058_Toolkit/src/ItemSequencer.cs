namespace Toolkit
{
    /// <summary>
    /// Class for linking an Image ID with an AsyncItemResult.
    /// </summary>
    public class ItemSequencer
    {
        #region Declarations

        /// <summary>
        /// ID of the image.
        /// </summary>
        private string _id;

        /// <summary>
        /// Payload carried alongside the ID. It is typed as object, so readers must cast it back to
        /// whatever type the creator stored.
        /// </summary>
        private object _object;

        /// <summary>
        /// AsyncItemResult object to link with ID.
        /// </summary>
        private AsyncItemResult _asyncResult;

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the ID of the image.
        /// </summary>
        public string Id
        {
            get { return _id; }
            // The ID stays writable after construction, so a lookup by ID stops matching this item
            // once it is reassigned.
            set { _id = value; }
        }

        /// <summary>
        /// Gets and sets object.
        /// </summary>
        public object Data
        {
            get { return _object; }
            set { _object = value; }
        }

        /// <summary>
        /// Gets and sets the AsyncItemResult object.
        /// </summary>
        public AsyncItemResult AsyncResult
        {
            get { return _asyncResult; }
            set { _asyncResult = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for ItemSequencer object.
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="asyncResult">AsyncResult</param>
        public ItemSequencer(string id, AsyncItemResult asyncResult, object data)
        {
            // Store values of the parameters into their private counterparts.
            this.Id = id;
            // No argument is checked, so null values are stored and returned as given.
            this.AsyncResult = asyncResult;
            this.Data = data;
        }
        #endregion
    }
}
