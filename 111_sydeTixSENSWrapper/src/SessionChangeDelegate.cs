namespace sydeTix.SENSWrapper
{
	/// <summary>
	/// Session Change delegate.
	/// </summary>
	public delegate void SessionChangeDelegate(object sender,SENSEventArgs e);	
}
