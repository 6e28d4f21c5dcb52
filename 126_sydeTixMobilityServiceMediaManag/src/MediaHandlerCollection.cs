/*
 * Keeps one media handler per media type and answers adapter queries by looking up a single
 * handler or by fanning out over all registered ones. Add, Remove and Clone lock on the map
 * itself. Clone copies the map, so both collections share the same handler objects but later adds
 * or removes on one do not reach the other. Per-media methods go through GetMediaHandler, which
 * yields null for an unregistered type, and turn that into false or NotSupported. The fan-out
 * methods rely on GetAllMediaHandlers returning null when empty, and they log exceptions and
 * report them as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.GenericMediaHandler;
using sydeTix.galroLor;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.MobilityServiceMediaManager
{
	internal class MediaHandlerCollection
	{
        /// <summary>
        /// Used only to record exceptions caught by the adapter query methods.
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so Add fails if a handler is already
        /// registered for that media type.
        /// </summary>
        private readonly Dictionary<EnumMediaType, IAbstractMediaHandler> _mediaHandlerMap;

		public MediaHandlerCollection()
			: this(new Dictionary<EnumMediaType, IAbstractMediaHandler>()) { }
		
        /// <summary>
        /// Used by Clone to wrap an already copied map; whatever map is passed also becomes the
        /// lock object.
        /// </summary>
        private MediaHandlerCollection( Dictionary<EnumMediaType, IAbstractMediaHandler> mediaHandlerMap )
		{
            _mediaHandlerMap = mediaHandlerMap;
		}

        public MediaHandlerCollection Clone()
        {
            lock( _mediaHandlerMap )
                return new MediaHandlerCollection( new Dictionary<EnumMediaType, IAbstractMediaHandler>( _mediaHandlerMap ) );
        }

	    public List<EnumMediaType> Keys
	    {
	        get
	        {
                // Returns a new list, so later changes to the map do not show up in it.
                return _mediaHandlerMap.Keys.ToList();
	        }
	    }
        
        public void Add( EnumMediaType media, IAbstractMediaHandler handler )
		{
			lock ( _mediaHandlerMap )
				_mediaHandlerMap.Add( media, handler );
		}

		public void Remove( EnumMediaType media )
		{
			lock ( _mediaHandlerMap )
				_mediaHandlerMap.Remove( media );
		}

		public bool ContainsKey( EnumMediaType media )
		{
			return _mediaHandlerMap.ContainsKey( media );
		}

		public void Clear()
		{
			_mediaHandlerMap.Clear();
		}

		public bool IsMediaHandlerInitialized( EnumMediaType mediaType )
		{
            // Unregistered media gives NotSupported, so the result is false rather than an
            // exception.
            return GetMediaHandlerState(mediaType) == EnumMediaHandlerState.Initialized;
		}

        /// <summary>
        /// Returns NotSupported when no handler is registered for the media type, so callers can tell
        /// "absent" apart from a real handler state.
        /// </summary>
        public EnumMediaHandlerState GetMediaHandlerState(EnumMediaType mediaType)
		{
			IAbstractMediaHandler mediaHandler = GetMediaHandler( mediaType );

			if ( mediaHandler == null )
				return EnumMediaHandlerState.NotSupported;

			return mediaHandler.GetMediaHandlerState();
		}

	    public List<IAbstractMediaHandler> GetAllMediaHandlers()
		{
		    // Returns null rather than an empty list when nothing is registered; every fan-out
		    // method below checks for that null.
		    return _mediaHandlerMap.Count <= 0 
                ? null 
                : _mediaHandlerMap.Select( o => o.Value ).ToList();
		}

		public IAbstractMediaHandler GetMediaHandler( EnumMediaType mediaType )
		{
		    // For a missing key, TryGetValue already leaves the handler null; the Count test only
		    // skips the lookup on an empty map.
		    return _mediaHandlerMap.Count <= 0 || !_mediaHandlerMap.TryGetValue(mediaType, out var mediaHandler) 
                ? null 
                : mediaHandler;
		}

        /// <summary>
        /// Concatenates each handler's adapters and skips handlers whose call returns false.
        /// Example: with handlers for WiFi (2 adapters) and DSL (call returns false), the list has
        /// 2 entries and the result is true. An exception partway through returns false but can
        /// leave a partly filled list.
        /// </summary>
        public bool GetAllAdapters(out List<GenericAdapter> adapterList)
        {
            var result = false;
            adapterList = null;

			var mediaHandlerList = GetAllMediaHandlers();

			if ( mediaHandlerList != null )
			{
                try
                {
                    adapterList = new List<GenericAdapter>();
                    foreach (IAbstractMediaHandler mediaHandler in mediaHandlerList)
                    {
                        if (mediaHandler.GetAllAdapters(out List<GenericAdapter> currAdapList))
                        {
                            adapterList.AddRange(currAdapList);
                        }
                    }
                    result = true;
                }
                catch(Exception ex)
                {
                    _log.Error(ex);
                }
			}

			return result;
        }

        public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<GenericAdapter> adapterListByMedia)
        {
            var result = false;
            adapterListByMedia = null;
            
            try
            {
                IAbstractMediaHandler mediaHandler = GetMediaHandler(mediaType);
                // The null check runs first, so an unregistered type never calls into a handler
                // and leaves the out list null.
                bool bRet = mediaHandler != null && mediaHandler.GetAllAdapters(out adapterListByMedia);
                result = bRet;
                // Clears whatever the handler wrote on a false return, so callers only get a list
                // when the result is true.
                if(!bRet)
                {
                    adapterListByMedia = null;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

			return result;
        }

        /// <summary>
        /// Adds one entry per handler that reports a preferred adapter. The result is true whenever
        /// any handler is registered, even if the list ends up empty.
        /// </summary>
        public bool GetPreferredAdapters(out List<GenericAdapter> preferredAdapters)
		{
		    var result = false;
		    preferredAdapters = null;

            try
            {
                 List<IAbstractMediaHandler> mediaHandlerList = GetAllMediaHandlers();
                 if ( mediaHandlerList != null )
                 {
                        preferredAdapters = new List<GenericAdapter>();
                        foreach ( IAbstractMediaHandler mediaHandler in mediaHandlerList )
                        {
                            if ( mediaHandler.GetPreferredAdapter( out GenericAdapter genericAdapter ) )
                            {
                                preferredAdapters.Add( genericAdapter );
                            }
                        }

                        result = true;
                 }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }


			return result;
		}

		/// <summary>
		/// Takes the first handler, in dictionary enumeration order, that finds the ID. When none
		/// does, msAdapter keeps whatever the last handler wrote to it.
		/// </summary>
		public bool GetAdapterByID( AdapterId adapterId, out GenericAdapter msAdapter )
		{
			var result = false;
			msAdapter = null;

            try
            {                
                List<IAbstractMediaHandler> mediaHandlerList = GetAllMediaHandlers();
                if ( mediaHandlerList != null )
                {
                    foreach ( IAbstractMediaHandler mediaHandler in mediaHandlerList )
                    {
                        if ( mediaHandler.GetAdapterByID( adapterId, out msAdapter ) )
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
			return result;
		}

		public bool SetPreferredAdapterByMedia( EnumMediaType mediaType, AdapterId adapterId )
		{
			IAbstractMediaHandler mediaHandler = GetMediaHandler( mediaType );

            // False for unregistered media; otherwise the handler's own result.
            return ( mediaHandler == null ? false : mediaHandler.SetPreferredAdapter( adapterId ) );
		}

		public bool GetPreferredAdapterByMedia( EnumMediaType mediaType, out GenericAdapter msAdapter )
		{
			msAdapter = null;

			IAbstractMediaHandler mediaHandler = GetMediaHandler( mediaType );

			return ( mediaHandler == null ? false : mediaHandler.GetPreferredAdapter( out msAdapter ) );
		}
		
		public void DeviceNotificationHandler(Object sender, DeviceEvent evt)
		{
            // nothing to be done for now
		}

		/// <summary>
		/// Handlers refresh one after another. An exception is not caught here, so it ends the loop
		/// and skips the handlers after it.
		/// </summary>
		public void RefreshAdapterList()
		{
            // trigger adapter detection
            List<IAbstractMediaHandler> mediaHandlerList = GetAllMediaHandlers();
            if (mediaHandlerList != null)
            {
                foreach (IAbstractMediaHandler mediaHandler in mediaHandlerList)
                {
                    mediaHandler.RefreshAdapterList();
                }
            }
		}

        public bool SetNextAdapter(EnumMediaType mediaType)
        {
            IAbstractMediaHandler mediaHandler = GetMediaHandler(mediaType);
            return (mediaHandler == null ? false : mediaHandler.SetNextAdapter());
        }
	}
}
