/*
 * Resolves annotation values from the "MobilityDB" store, which each instance opens read-only when
 * it is built. GetLocalizedAnnotations is the public entry point. For each key in the caller's
 * dictionary it reads the annotation's TYPE. An image gets its stored value with the images folder
 * in front. A text annotation goes through a chain of lookups in ANNOTATION_DEFINITION and
 * ANNOTATION_LOCALIZATION until one returns non-empty text. Each private reader returns an empty
 * string, or Undefined for the type, when the id is empty or no row matches, and that is what lets
 * the chain fall through to the next lookup.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;

using sydeTix.ConfigMgr;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.DataStoreHelpers;

namespace sydeTix.MobilityServiceDataAccess
{
	/// <summary>
	/// Encapsulates all the database accesses for localized annotation data from the mobility sqlite db 
	/// </summary>
	public class AnnotationStore : IDisposable
	{
		/// <summary>
		/// _dataFactory is kept so that Dispose can reach the store it created. _sqlLiteDb is only
		/// set when CreateStore returns a store, and the readers use it without a null check, so a
		/// store must exist before they are called.
		/// </summary>
		private readonly DataStoreFactory _dataFactory;
		private readonly IRelationalDB _sqlLiteDb;
		private readonly IAppLog _log;
		private const string selectClause = "select ";
		private const string fromClause = " from ";
		private const string whereClause = " where ";

		/// <summary>
		/// Prefix put in front of an image annotation's stored VALUE; for example, a VALUE of
		/// "logo.png" is returned as "/Images/logo.png".
		/// </summary>
		private const string	imagesFolder			= "/Images/";

		/// <summary>
		/// Constructor
		/// </summary>
		public AnnotationStore ()
		{
			// Logger with an empty prefix; the other constructor takes the caller's logger
			// instead.
			_log	=	new AppLog	( "", true );

			_dataFactory = new DataStoreFactory ();

			// CreateStore may return null; then nothing is opened and _sqlLiteDb stays unset.
			IDataStore dataStore = _dataFactory.CreateStore ("MobilityDB");
			if ( dataStore != null )
			{
				dataStore.Open ( accessType.ReadOnly );	// Open for read and write to execute text SQL queries

				// The as-cast yields null if the store does not implement IRelationalDB.
				_sqlLiteDb = dataStore as IRelationalDB;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public AnnotationStore ( IAppLog log )
		{
			// Same setup as the parameterless constructor, except that logging goes to the
			// supplied log.
			_log	=	log;

			_dataFactory	=	new DataStoreFactory ();
			IDataStore dataStore = _dataFactory.CreateStore ("MobilityDB");
			if ( dataStore != null )
			{
				dataStore.Open ( accessType.ReadOnly );	// Open for read and write to execute text SQL queries

				_sqlLiteDb = dataStore as IRelationalDB;
			}
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void	Dispose	()
		{
			// Closes the store through the factory rather than through _sqlLiteDb, which is not
			// cleared, so no reader should run after Dispose.
			if ( _dataFactory != null )
			{
				_dataFactory.DataStore.Close();
			}
		}

		/// <summary>
		/// Returns VALUE from ANNOTATION_DEFINITION only when the row's DEFAULT_LOCALE_ID equals
		/// localeID, so text comes back only when the given locale is the annotation's own default.
		/// A null locale is sent as an empty string. An empty id or no matching row gives an empty
		/// string.
		/// </summary>
		private string	ReadAnnotationTableEntry ( string annotationID, string localeID )
											{
		string	annotationValue	=	string.Empty;
		if ( string.IsNullOrEmpty ( annotationID ) )
		{
			return	annotationValue;
		}

		DbDataReader	dataReader;
		object			dataTable		=	null;

		string		command			=	"select VALUE from ANNOTATION_DEFINITION where ANNOTATION_ID=? and DEFAULT_LOCALE_ID=?";

		// GetView returns a reader in dataTable; the two placeholders are bound in order to the id
		// and the locale.
		_sqlLiteDb.GetView ( command, out dataTable, annotationID, localeID ?? string.Empty );

		if ( dataTable != null )
		{
			dataReader	=	dataTable	as	DbDataReader;

			// The loop stops after the first row, so if several rows match, the one the query
			// yields first wins.
			foreach ( DbDataRecordHelper theRecord in dataReader.GetRows() )
			{
				annotationValue =	theRecord.GetString("VALUE");
				break;
			}

			dataReader.Close();
		}

		return	annotationValue;
											}

		/// <summary>
		/// Looks up the translated VALUE for one annotation and one locale. GetLocalizedAnnotations
		/// calls it for up to three locales in turn, and an empty result tells it to try the next
		/// one.
		/// </summary>
		private string	ReadAnnotationLocalizationTableEntry ( string annotationID, string localeID )
														{
		string	annotationValue			= string.Empty;
		if ( string.IsNullOrEmpty ( annotationID ) )
		{
			return	annotationValue;
		}

		DbDataReader	dataReader;
		object			dataTable		=	null;

		string		command			=	"select VALUE from ANNOTATION_LOCALIZATION where ANNOTATION_ID=? and LOCALE_ID=?";

		_sqlLiteDb.GetView ( command, out dataTable, annotationID, localeID ?? string.Empty );

		if ( dataTable != null )
		{
			dataReader	=	dataTable	as	DbDataReader;

			foreach ( DbDataRecordHelper theRecord in dataReader.GetRows() )
			{
				annotationValue	=	theRecord.GetString("VALUE");
				break;
			}

			dataReader.Close();
		}

		return	annotationValue;
														}

		/// <summary>
		/// Supplies the locale for the last fallback step and logs it when found; it is empty when
		/// the id is empty or has no definition row.
		/// </summary>
		private string	ReadAnnotationDefaultLocaleID ( string annotationID )
												{
		string	annotationDefaultLocaleID			=	string.Empty;

		if ( !string.IsNullOrEmpty ( annotationID ) )
		{
			DbDataReader	dataReader;
			object			dataTable		=	null;

			string		command			=	"select DEFAULT_LOCALE_ID from ANNOTATION_DEFINITION where ANNOTATION_ID=?";

			_sqlLiteDb.GetView ( command, out dataTable, annotationID );

			if ( dataTable != null )
			{
				dataReader	=	dataTable	as	DbDataReader;

				foreach ( DbDataRecordHelper theRecord in dataReader.GetRows() )
				{
					annotationDefaultLocaleID			=	theRecord.GetString("DEFAULT_LOCALE_ID");
					_log.Info ( string.Format ( "Annotation id-{0} has {1} as default locale", annotationID, annotationDefaultLocaleID ) );
					break;
				}

				dataReader.Close();
			}
		}

		return	annotationDefaultLocaleID;
												}

		/// <summary>
		/// An empty id or a missing definition row leaves Undefined, and GetLocalizedAnnotations
		/// then stores an empty value for that key.
		/// </summary>
		private EnumAnnotationType	ReadAnnotationType	( string annotationID )
																{
		EnumAnnotationType	annotationType		=	EnumAnnotationType.Undefined;
		string				theAnnotationType	=	string.Empty;

		if ( !string.IsNullOrEmpty ( annotationID ) )			
		{
			DbDataReader	dataReader;
			object			dataTable		=	null;

			string		command			=	"select TYPE from ANNOTATION_DEFINITION where ANNOTATION_ID=?";

			_sqlLiteDb.GetView ( command, out dataTable, annotationID );

			if ( dataTable != null )
			{
				dataReader	=	dataTable	as	DbDataReader;

				foreach ( DbDataRecordHelper theRecord in dataReader.GetRows() )
				{
					theAnnotationType		=	theRecord.GetString("TYPE");
					_log.Info ( string.Format ( "Annotation id-{0} is of type {1}", annotationID, theAnnotationType ) );
					break;
				}						

				// The comparison ignores case, so "Image", "IMAGE" and "image" all count as IMAGE;
				// any other TYPE text stays Undefined and gets an empty value.
				if ( theAnnotationType.ToLower() == EnumAnnotationType.IMAGE.ToString().ToLower() )
				{
					annotationType	=	EnumAnnotationType.IMAGE;
				}

				else if ( theAnnotationType.ToLower() == EnumAnnotationType.TEXT.ToString().ToLower() )
				{
					annotationType	=	EnumAnnotationType.TEXT;
				}

				dataReader.Close();
			}
		}
		
		return	annotationType;
																}

		/// <summary>
		/// Image values ignore the locale entirely; only the definition row is consulted.
		/// </summary>
		private string	ReadImageAnnotationValue	( string annotationID )
													{
		string	annotationValue		=	string.Empty;

		if ( !string.IsNullOrEmpty ( annotationID ) )
		{
			DbDataReader	dataReader;
			object			dataTable		=	null;

			string		command			=	"select VALUE from ANNOTATION_DEFINITION where ANNOTATION_ID=?";

			_sqlLiteDb.GetView ( command, out dataTable, annotationID );

			if ( dataTable != null )
			{
				dataReader	=	dataTable	as	DbDataReader;

				foreach ( DbDataRecordHelper theRecord in dataReader.GetRows() )
				{
					annotationValue		=	theRecord.GetString("VALUE");

					// An empty VALUE is returned without the folder prefix, so a missing image
					// stays empty instead of becoming a bare "/Images/".
					if ( string.IsNullOrEmpty ( annotationValue ) )
					{
						break;
					}

					_log.Info ( string.Format ( "Annotation id-{0} has value {1}", annotationID, annotationValue ) );
					annotationValue			=	imagesFolder + annotationValue;
					break;
				}

				dataReader.Close();
			}
		}

		return	annotationValue;
													}

		/// <summary>
		/// GetLocalizedAnnotations
		/// </summary>
		/// <param name="clientCookie">Cookie of the client</param>
		/// <param name="annotationTable">Annotation table.</param>
		public	bool				GetLocalizedAnnotations	( CookieInfo clientCookie, ref Dictionary<string, AnnotationItem> annotationTable )
		{
			// retVal turns false only if writing an item back into the dictionary throws; empty or
			// missing annotation values still count as success.
			bool	retVal						=	true;

			// The client locale is read from the cookie once per call and reused for every key.
			string	clientLocale				=	ConfigManager.ConfigManagerInstance.ReadClientLocale ( clientCookie );

			if ( annotationTable != null )
			{
				// The keys are copied into an array first, so the loop can assign
				// annotationTable[key] without changing the collection it is enumerating.
				string[]	annotationTableKeys		=	new string [annotationTable.Keys.Count];
				annotationTable.Keys.CopyTo ( annotationTableKeys, 0 );

				foreach ( string annotationKey in annotationTableKeys )
				{
					AnnotationItem	annotationItem			=	new EngineDefinitions.AnnotationItem();
					string	annotationDefaultLocaleID		=	string.Empty;
					string	annotationValue					=	string.Empty;

					// Empty keys are skipped and keep whatever entry the caller gave them.
					if ( !string.IsNullOrEmpty ( annotationKey) )
					{
						string	key	=	annotationKey;

						// Read the annotation type
						EnumAnnotationType	annotationType			=	ReadAnnotationType ( key );

						// Case 1: if the annotation is an IMAGE type, read the value from ANNOTATION_DEFINITION
						// Case 2: if the annotation is a TEXT type
						// Case 2.1: read the value from ANNOTATION_DEFINITION when its default locale is the client locale
						// Case 2.2: otherwise read the value from ANNOTATION_LOCALIZATION on the client locale
						// Case 2.3: otherwise read it on the global default locale
						// Case 2.4: otherwise read it on the annotation's default locale
						if ( annotationType == EnumAnnotationType.IMAGE )
						{
							annotationValue	=	ReadImageAnnotationValue ( key );	// Covers the case 1
						}

						else if ( annotationType == EnumAnnotationType.TEXT )
						{
							// Example with client locale A, global default B and annotation
							// default C: a definition row whose default is A answers here.
							// Otherwise an A localization row answers, then a B row, then a C row.
							// If all of these are empty, the item is stored with an empty value.
							annotationValue	=	ReadAnnotationTableEntry ( key, clientLocale );	// 2.1

							if ( string.IsNullOrEmpty ( annotationValue ) )	// 2.2
							{
								annotationValue	=	ReadAnnotationLocalizationTableEntry ( key, clientLocale );

								if ( string.IsNullOrEmpty ( annotationValue ) )	// 2.3
								{
									string	globalDefaultLocale			=	ConfigManager.ConfigManagerInstance.GetGlobalDefaultLocale();

									// An empty global default skips this lookup instead of
									// querying with an empty locale.
									if ( !string.IsNullOrEmpty ( globalDefaultLocale ) )
									{
										annotationValue	=	ReadAnnotationLocalizationTableEntry ( key, globalDefaultLocale );
									}

									if ( string.IsNullOrEmpty ( annotationValue ) )	// 2.4
									{
										annotationDefaultLocaleID	=	ReadAnnotationDefaultLocaleID ( key );

										if ( !string.IsNullOrEmpty ( annotationDefaultLocaleID ) )
										{
											annotationValue	=	ReadAnnotationLocalizationTableEntry ( key, annotationDefaultLocaleID );
										}
									}
								}
							}
						}
							
						// A new item replaces the caller's entry for every non-empty key,
						// including Undefined types, whose value is empty.
						annotationItem.Type			=	annotationType;
						annotationItem.Value		=	annotationValue;
						annotationItem.AnnotationId	=	key;
						annotationItem.Value		=	annotationValue;

						try
						{
							// Assigning to an existing key replaces its item. A failure is logged
							// and recorded in retVal, but the remaining keys are still processed.
							annotationTable[annotationKey]	=	annotationItem;
						}

						catch ( Exception er )
						{
							_log.Error ( er );
							retVal	=	false;
						}
					}
				}
			}

			return retVal;
		}

	}
}
