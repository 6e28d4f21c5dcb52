/*
 * Copies an EAP protocol definition from the engine definitions into a CampusConMethod, with one
 * helper per protocol. GetCampusProtocolConnectionMethod is the only public method. It switches on
 * the protocol name string, casts the protocol to the matching class, and passes it to a helper
 * that fills the caller's CampusConMethod in place and returns true on success. Every helper reads
 * AuthMode.AuthModeType for the mode, credential source and tunnel identities, and
 * ServerCertificate for validation flags, server names and trusted CAs. GetOuterTunnel and
 * GetInnerTunnel turn tunnel identity formats into fresh CampusTunnelIdentity objects. Exceptions
 * inside a helper are logged through one shared static logger and reported as false.
 */
using System;
using System.Collections.Generic;

using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// Stateless apart from the logger below, so the methods can be called in any order. Each call
    /// only mutates the CampusConMethod it is given. Callers own that object and must supply it
    /// already constructed, with its AuthProtocol, PACUsage, TrustedCAList and
    /// CertSelectionCriteria members present, because the helpers write into them rather than
    /// creating them.
    /// </summary>
    internal static class ConnectionMethodDeserializers
    {
        /// <summary>
        /// Shared by every helper's catch block; each caught exception is passed to Error before
        /// the helper returns false.
        /// </summary>
        private static IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Entry point that picks a helper from the protocol name and returns that helper's result.
        /// baseEapProtocol must not be null, since its ProtocolName is read before any check.
        /// campusConMethod is passed by ref, but no helper reassigns it; results arrive only by
        /// mutating the existing object. A false return can still leave some fields already
        /// written.
        /// </summary>
        public static bool GetCampusProtocolConnectionMethod (BaseEapProtocol baseEapProtocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            // The match is on exact, case-sensitive strings. For example, "PEAP-MSCHAPV2" selects
            // the PEAP-MSCHAPv2 helper, while "peap-mschapv2" falls through to default and returns
            // false.
            switch (baseEapProtocol.ProtocolName)
            {
                case "PEAP-MSCHAPV2":
                    // The 'as' cast yields null when the object's runtime type does not match the
                    // name it reports. Every helper checks for a null protocol and returns false,
                    // so a mismatched name and class give false rather than an exception.
                    retVal = Get_PeapMschapv2_ConnectionMethod (baseEapProtocol as PeapMschapv2, ref campusConMethod);
                    break;

                case "TLS":
                    retVal = Get_Tls_ConnectionMethod (baseEapProtocol as Tls, ref campusConMethod);
                    break;

                case "PEAP-TLS":
                    retVal = Get_PeapTlsConnectionMethod (baseEapProtocol as PeapTls, ref campusConMethod);
                    break;

                case "PEAP-GTC":
                    retVal = Get_PeapGtc_ConnectionMethod (baseEapProtocol as PeapGtc, ref campusConMethod);
                    break;

                case "FAST-MSCHAPV2":
                    retVal = Get_FastMschapv2_ConnectionMethod (baseEapProtocol as FastMschapv2, ref campusConMethod);
                    break;

                case "FAST-GTC":
                    retVal = Get_FastGtc_ConnectionMethod (baseEapProtocol as FastGtc, ref campusConMethod);
                    break;

                case "FAST-TLS":
                    retVal = Get_FastTls_ConnectionMethod (baseEapProtocol as FastTls, ref campusConMethod);
                    break;

                case "TTLS-PAP":
                    retVal = Get_TTLS_PAP_ConnectionMethod (baseEapProtocol as TtlsPap, ref campusConMethod);
                    break;

                case "TTLS-MSCHAPV2":
                    retVal = Get_TTLS_MSCHAPV2_ConnectionMethod (baseEapProtocol as TtlsMschapv2, ref campusConMethod);
                    break;

                case "TTLS-GTC":
                    retVal = Get_TTLS_GTC_ConnectionMethod (baseEapProtocol as TtlGtc, ref campusConMethod);
                    break;

                // Unknown names are passed to Logger.Logic.Assert together with the offending
                // name. retVal stays false, so the caller still sees a failure result.
                default:
                    Logger.Logic.Assert (false, "Invalid protocol {0}", baseEapProtocol.ProtocolName);
                    break;
            }

            // retVal is true only when the chosen helper finished all of its assignments without
            // throwing.
            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for PEAP with MSCHAPv2. It copies the mode, protocol name,
        /// credential type, both tunnel identities, the certificate validation flags, the account
        /// name, fast reconnect, server names and trusted CAs. Any exception along the nested
        /// property chains is caught below, logged and turned into false.
        /// </summary>
        private static bool Get_PeapMschapv2_ConnectionMethod (PeapMschapv2 eapPeapMschapv2Protocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                // This check sits inside the try. A null campusConMethod is not tested here: the
                // first assignment throws, the catch logs it, and the method returns false.
                if (eapPeapMschapv2Protocol == null)
                {
                    return retVal;
                }

                // These chains assume AuthMode, AuthModeType, CredentialSource and
                // ServerCertificate are all non-null. A missing link throws NullReferenceException
                // into the catch, after any earlier fields have already been written.
                campusConMethod.AuthenticationMode = eapPeapMschapv2Protocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapPeapMschapv2Protocol.ProtocolName;
                // CredentialSource appears twice in the path: the outer object wraps the concrete
                // source. CredentialType is read from that inner source, whose runtime type is
                // tested again below.
                campusConMethod.CredentialSource = eapPeapMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
               // GetOuterTunnel and GetInnerTunnel always return a new object, so any tunnel
               // identity the target held before is replaced, never merged.
               campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapPeapMschapv2Protocol.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (eapPeapMschapv2Protocol.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = eapPeapMschapv2Protocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapPeapMschapv2Protocol.ServerCertificate.TrustAnyCA;

                // AccountName is copied only when the inner credential source is an Account. For
                // other source types, the target's existing AccountName is left unchanged.
                if (eapPeapMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = eapPeapMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                // FastReconnect is copied as-is, with no conversion.
                campusConMethod.FastReconnect = eapPeapMschapv2Protocol.FastReconnect;

                // A null ServerNameList leaves both ValidateServerNames and ServerNames untouched.
                // A non-null but empty list sets ValidateServerNames to false and appends nothing.
                if (eapPeapMschapv2Protocol.ServerCertificate.ServerNameList != null)
                {
                    // The flag depends only on the array length, not on its content. A list
                    // holding only empty strings still sets it to true, even though the loop below
                    // appends nothing.
                    if (eapPeapMschapv2Protocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    // Names are appended, each followed by a semicolon, onto whatever ServerNames
                    // already holds; a null starting value concatenates as empty. For example, {
                    // "radius1", "", "radius2" } adds "radius1;radius2;", because the empty entry
                    // is skipped.
                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapPeapMschapv2Protocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                // The protocol's trusted CAs are added after any entries already in the target
                // list. Running the same target through twice therefore lists them twice.
                campusConMethod.TrustedCAList.AddRange (eapPeapMschapv2Protocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                // Any exception from the body ends up here, including one from a collection's Add
                // or AddRange. The partial writes made before it stay on campusConMethod.
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for PEAP-TLS, where the client proves itself with a certificate.
        /// No inner tunnel identity or account name is copied. Instead, certificate selection
        /// criteria and, for user certificates, the physical location are copied. Both null checks
        /// come before the try, so either null argument returns false without logging.
        /// </summary>
        private static bool Get_PeapTlsConnectionMethod (PeapTls eapPeapTls, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            if (eapPeapTls == null)
                return retVal;
            if (campusConMethod == null)
                return retVal;

            try
            {
                // Once inside the try, a broken AuthMode or ServerCertificate chain throws into
                // the catch, which logs it and returns false.
                campusConMethod.AuthenticationMode = eapPeapTls.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapPeapTls.ProtocolName;
                campusConMethod.CredentialSource = eapPeapTls.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapPeapTls.AuthMode.AuthModeType.OuterTunnel);

                // Only UserCertificate and MachineCertificate sources add certificate details. Any
                // other source type leaves CertPhysicalLocation and CertSelectionCriteria as they
                // were.
                if (eapPeapTls.AuthMode.AuthModeType.CredentialSource.CredentialSource is UserCertificate)
                {
                    var certificate = eapPeapTls.AuthMode.AuthModeType.CredentialSource.CredentialSource as UserCertificate;

                    // A null location leaves the target's current CertPhysicalLocation in place
                    // rather than clearing it.
                    if (certificate.CertPhysicalLocation != null)
                    {
                        campusConMethod.CertPhysicalLocation = certificate.CertPhysicalLocation;
                    }

                    if (certificate.criteriaList != null)
                    {
                        // Each criteria entry is passed to CertSelectionCriteria.Add as a
                        // Key/Value pair, in array order. If Add throws, for instance on a key it
                        // rejects, the catch ends the whole method with false.
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }
                }
                else if (eapPeapTls.AuthMode.AuthModeType.CredentialSource.CredentialSource is MachineCertificate)
                {
                    // The machine-certificate branch copies only the selection criteria; there is
                    // no physical location to copy here.
                    var certificate = eapPeapTls.AuthMode.AuthModeType.CredentialSource.CredentialSource as MachineCertificate;

                    if (certificate.criteriaList != null)
                    {
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }

                }

                // Same rule as the other helpers: null keeps the target's server-name fields, and
                // a non-null list sets ValidateServerNames from its length.
                if (eapPeapTls.ServerCertificate.ServerNameList != null)
                {
                    if (eapPeapTls.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapPeapTls.ServerCertificate.ServerNameList);
                    // Unlike the password-based helpers, this loop appends every entry without an
                    // emptiness check. For example, { "a", "" } adds "a;;".
                    foreach (string certServer in serverNames)
                    {
                        campusConMethod.ServerNames += certServer + ";";
                    }
                }

                // FastReconnect and the certificate validation flags are written after the server
                // names here, but the order has no effect because the assignments are independent.
                campusConMethod.FastReconnect = eapPeapTls.FastReconnect;
                campusConMethod.ValidateServerCertificate = eapPeapTls.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapPeapTls.ServerCertificate.TrustAnyCA;
                campusConMethod.TrustedCAList.AddRange (eapPeapTls.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                return retVal;
            }

            return retVal;

        }

        /// <summary>
        /// Fills campusConMethod for plain EAP-TLS. It copies the same certificate-based fields as
        /// the PEAP-TLS helper, but sets no FastReconnect, inner tunnel identity or account name.
        /// Null protocol or null target returns false before the try, so nothing is logged.
        /// </summary>
        private static bool Get_Tls_ConnectionMethod (Tls eapTlsProtocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            if (eapTlsProtocol == null)
                return retVal;
            if (campusConMethod == null)
                return retVal;

            try
            {
                // AuthProtocol must already exist on the target; only its Name is assigned.
                campusConMethod.AuthenticationMode = eapTlsProtocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapTlsProtocol.ProtocolName;
                campusConMethod.CredentialSource = eapTlsProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;

                // UserCertificate contributes location and criteria, MachineCertificate only
                // criteria. Other credential source types contribute neither.
                if (eapTlsProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is UserCertificate)
                {
                    var certificate = eapTlsProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as UserCertificate;

                    if (certificate.CertPhysicalLocation != null)
                    {
                        campusConMethod.CertPhysicalLocation = certificate.CertPhysicalLocation;
                    }

                    if (certificate.criteriaList != null)
                    {
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }
                }
                else if (eapTlsProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is MachineCertificate)
                {
                    var certificate = eapTlsProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as MachineCertificate;

                    if (certificate.criteriaList != null)
                    {
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }
                }

                // The outer identity is read after the certificate details. If a credential step
                // throws, OuterTunnelIdentity keeps its previous value.
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapTlsProtocol.AuthMode.AuthModeType.OuterTunnel);

                // Null keeps the existing server-name fields. Any non-null list, even one with
                // only empty strings, sets ValidateServerNames to true when its length is above
                // zero.
                if (eapTlsProtocol.ServerCertificate.ServerNameList != null)
                {
                    if (eapTlsProtocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapTlsProtocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        // Entries are appended unfiltered, so a null or empty entry contributes a
                        // bare ";".
                        campusConMethod.ServerNames += certServer + ";";
                    }
                }

                // TrustAnyCA and ValidateServerCertificate are copied independently; neither is
                // derived from the other.
                campusConMethod.ValidateServerCertificate = eapTlsProtocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapTlsProtocol.ServerCertificate.TrustAnyCA;
                campusConMethod.TrustedCAList.AddRange (eapTlsProtocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                // Returns the still-false retVal, so the caller sees false while the fields set
                // before the exception remain.
                _log.Error(exc);
                return retVal;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for PEAP with GTC. It follows the PEAP-MSCHAPv2 path, with one
        /// addition: EncryptionLabelVersion, which is copied only in this helper. A null protocol
        /// returns false from inside the try; a null target throws on the first assignment and is
        /// logged.
        /// </summary>
        private static bool Get_PeapGtc_ConnectionMethod (PeapGtc eapPeapGtcProtocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (eapPeapGtcProtocol == null)
                {
                    return retVal;
                }

                campusConMethod.AuthenticationMode = eapPeapGtcProtocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapPeapGtcProtocol.ProtocolName;
                campusConMethod.CredentialSource = eapPeapGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;

                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapPeapGtcProtocol.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (eapPeapGtcProtocol.AuthMode.AuthModeType.InnerTunnel);
                // EncryptionLabelVersion is copied straight across.
                campusConMethod.EncryptionLabelVersion = eapPeapGtcProtocol.EncryptionLabelVersion;
                campusConMethod.ValidateServerCertificate = eapPeapGtcProtocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapPeapGtcProtocol.ServerCertificate.TrustAnyCA;

                // The account name is taken only from an Account source. Any other source leaves
                // AccountName as it was.
                if (eapPeapGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = eapPeapGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                campusConMethod.FastReconnect = eapPeapGtcProtocol.FastReconnect;

                // Empty and null names are skipped, so { "", "srv" } adds only "srv;", while
                // ValidateServerNames becomes true because the list length is 2.
                if (eapPeapGtcProtocol.ServerCertificate.ServerNameList != null)
                {
                    if (eapPeapGtcProtocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapPeapGtcProtocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (eapPeapGtcProtocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                // Setting retVal to false here is what makes a partial fill report failure.
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for EAP-FAST with MSCHAPv2. It copies the PEAP-style password
        /// fields plus the PAC settings from UsePAC. UsePAC must be non-null, or reading Enabled
        /// throws into the catch.
        /// </summary>
        private static bool Get_FastMschapv2_ConnectionMethod (FastMschapv2 eapFastMschapv2Protocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (eapFastMschapv2Protocol == null)
                {
                    return retVal;
                }

                campusConMethod.AuthenticationMode = eapFastMschapv2Protocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapFastMschapv2Protocol.ProtocolName;
                campusConMethod.CredentialSource = eapFastMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapFastMschapv2Protocol.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (eapFastMschapv2Protocol.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = eapFastMschapv2Protocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapFastMschapv2Protocol.ServerCertificate.TrustAnyCA;

                if (eapFastMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = eapFastMschapv2Protocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                campusConMethod.FastReconnect = eapFastMschapv2Protocol.FastReconnect;

                // A non-null Enabled object is what turns PAC use on; its presence alone matters,
                // not a boolean. Null sets PACUsage.Enabled to false and leaves the Provisioning
                // values from before untouched.
                if (eapFastMschapv2Protocol.UsePAC.Enabled != null)
                {
                    campusConMethod.PACUsage.Enabled = true;
                    // With Enabled set, Provisioning must be non-null. A null Auto means manual
                    // provisioning. For example, Auto present with Type "X" gives Mode "Auto" and
                    // ServerAuthentication "X", while Auto null gives Mode "Manual" and an empty
                    // ServerAuthentication.
                    if (eapFastMschapv2Protocol.UsePAC.Enabled.Provisioning.Auto != null)
                    {
                        campusConMethod.PACUsage.Provisioning.Mode = "Auto";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = eapFastMschapv2Protocol.UsePAC.Enabled.Provisioning.Auto.Type;
                    }
                    else
                    {
                        // Manual mode clears ServerAuthentication, so a value left over from an
                        // earlier Auto fill does not survive.
                        campusConMethod.PACUsage.Provisioning.Mode = "Manual";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = String.Empty;
                    }
                }
                else
                {
                    // Provisioning.Mode and ServerAuthentication are not reset here, so the target
                    // may still carry earlier provisioning values with PAC disabled.
                    campusConMethod.PACUsage.Enabled = false;
                }

                // Null keeps the previous server-name fields. Otherwise non-empty entries are
                // appended with ";" separators.
                if (eapFastMschapv2Protocol.ServerCertificate.ServerNameList != null)
                {
                    if (eapFastMschapv2Protocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapFastMschapv2Protocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (eapFastMschapv2Protocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for EAP-FAST with TLS. It copies the tunnel identities and
        /// validation flags, certificate details taken the same way as the TLS helpers, fast
        /// reconnect, PAC settings, server names and trusted CAs. No account name is read. A null
        /// protocol returns false from inside the try.
        /// </summary>
        private static bool Get_FastTls_ConnectionMethod (FastTls eapFastTls, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (eapFastTls == null)
                {
                    return retVal;
                }

                campusConMethod.AuthenticationMode = eapFastTls.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapFastTls.ProtocolName;
                campusConMethod.CredentialSource = eapFastTls.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapFastTls.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (eapFastTls.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = eapFastTls.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapFastTls.ServerCertificate.TrustAnyCA;

                // UserCertificate supplies location and criteria, MachineCertificate only
                // criteria. Each Add failure is caught and makes the method return false.
                if (eapFastTls.AuthMode.AuthModeType.CredentialSource.CredentialSource is UserCertificate)
                {
                    var certificate = eapFastTls.AuthMode.AuthModeType.CredentialSource.CredentialSource as UserCertificate;

                    if (certificate.CertPhysicalLocation != null)
                    {
                        campusConMethod.CertPhysicalLocation = certificate.CertPhysicalLocation;
                    }

                    if (certificate.criteriaList != null)
                    {
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }
                }
                else if (eapFastTls.AuthMode.AuthModeType.CredentialSource.CredentialSource is MachineCertificate)
                {
                    var certificate = eapFastTls.AuthMode.AuthModeType.CredentialSource.CredentialSource as MachineCertificate;

                    if (certificate.criteriaList != null)
                    {
                        for (int i = 0; i < certificate.criteriaList.Length; i++)
                        {
                            campusConMethod.CertSelectionCriteria.Add (certificate.criteriaList[i].Key, certificate.criteriaList[i].Value);
                        }
                    }

                }


                campusConMethod.FastReconnect = eapFastTls.FastReconnect;

                // Same PAC rule as the FAST-MSCHAPv2 helper: presence of Enabled means enabled,
                // presence of Auto means "Auto" with its Type, otherwise "Manual" with an empty
                // server authentication.
                if (eapFastTls.UsePAC.Enabled != null)
                {
                    campusConMethod.PACUsage.Enabled = true;
                    if (eapFastTls.UsePAC.Enabled.Provisioning.Auto != null)
                    {
                        campusConMethod.PACUsage.Provisioning.Mode = "Auto";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = eapFastTls.UsePAC.Enabled.Provisioning.Auto.Type;
                    }
                    else
                    {
                        campusConMethod.PACUsage.Provisioning.Mode = "Manual";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = String.Empty;
                    }
                }
                else
                {
                    campusConMethod.PACUsage.Enabled = false;
                }

                // Empty entries are skipped here. The list length alone decides
                // ValidateServerNames.
                if (eapFastTls.ServerCertificate.ServerNameList != null)
                {
                    if (eapFastTls.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapFastTls.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (eapFastTls.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for EAP-FAST with GTC. It uses the same sequence as the
        /// FAST-MSCHAPv2 helper: password fields, account name, fast reconnect, PAC settings,
        /// server names and trusted CAs. It returns true only if every step completes.
        /// </summary>
        private static bool Get_FastGtc_ConnectionMethod (FastGtc eapFastGtcProtocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (eapFastGtcProtocol == null)
                {
                    return retVal;
                }

                campusConMethod.AuthenticationMode = eapFastGtcProtocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = eapFastGtcProtocol.ProtocolName;
                campusConMethod.CredentialSource = eapFastGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (eapFastGtcProtocol.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (eapFastGtcProtocol.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = eapFastGtcProtocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = eapFastGtcProtocol.ServerCertificate.TrustAnyCA;

                if (eapFastGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = eapFastGtcProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                campusConMethod.FastReconnect = eapFastGtcProtocol.FastReconnect;
                // PAC is enabled by a non-null Enabled object. Auto versus Manual depends on
                // whether Provisioning.Auto is present, and Manual clears ServerAuthentication.
                if (eapFastGtcProtocol.UsePAC.Enabled != null)
                {
                    campusConMethod.PACUsage.Enabled = true;
                    if (eapFastGtcProtocol.UsePAC.Enabled.Provisioning.Auto != null)
                    {
                        campusConMethod.PACUsage.Provisioning.Mode = "Auto";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = eapFastGtcProtocol.UsePAC.Enabled.Provisioning.Auto.Type;
                    }
                    else
                    {
                        campusConMethod.PACUsage.Provisioning.Mode = "Manual";
                        campusConMethod.PACUsage.Provisioning.ServerAuthentication = String.Empty;
                    }
                }
                else
                {
                    campusConMethod.PACUsage.Enabled = false;
                }

                if (eapFastGtcProtocol.ServerCertificate.ServerNameList != null)
                {
                    if (eapFastGtcProtocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (eapFastGtcProtocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (eapFastGtcProtocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for TTLS with PAP. It copies the password-style fields: mode,
        /// protocol name, credential type, both tunnel identities, validation flags, account name,
        /// fast reconnect, server names and trusted CAs. There is no PAC or certificate handling.
        /// </summary>
        private static bool Get_TTLS_PAP_ConnectionMethod (TtlsPap TTLSPAPProtocol, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (TTLSPAPProtocol == null)
                {
                    return retVal;
                }

                // AuthProtocol.Name takes the protocol's own ProtocolName, which for objects
                // reaching here through the dispatcher is "TTLS-PAP".
                campusConMethod.AuthenticationMode = TTLSPAPProtocol.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = TTLSPAPProtocol.ProtocolName;
                campusConMethod.CredentialSource = TTLSPAPProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (TTLSPAPProtocol.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (TTLSPAPProtocol.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = TTLSPAPProtocol.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = TTLSPAPProtocol.ServerCertificate.TrustAnyCA;

                if (TTLSPAPProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = TTLSPAPProtocol.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                // No PAC fields are touched for TTLS, so any PACUsage values already on the target
                // stay as they were.
                campusConMethod.FastReconnect = TTLSPAPProtocol.FastReconnect;

                if (TTLSPAPProtocol.ServerCertificate.ServerNameList != null)
                {
                    if (TTLSPAPProtocol.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (TTLSPAPProtocol.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (TTLSPAPProtocol.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for TTLS with MSCHAPv2. It copies the same fields in the same
        /// order as the TTLS-PAP helper, and any exception makes it return false after logging.
        /// </summary>
        private static bool Get_TTLS_MSCHAPV2_ConnectionMethod (TtlsMschapv2 ttlsMschapv2, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (ttlsMschapv2 == null)
                {
                    return retVal;
                }

                campusConMethod.AuthenticationMode = ttlsMschapv2.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = ttlsMschapv2.ProtocolName;
                campusConMethod.CredentialSource = ttlsMschapv2.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (ttlsMschapv2.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (ttlsMschapv2.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = ttlsMschapv2.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = ttlsMschapv2.ServerCertificate.TrustAnyCA;

                if (ttlsMschapv2.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = ttlsMschapv2.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                // As in the other helpers, FastReconnect is copied before the server names, so it
                // is kept even if a later step throws.
                campusConMethod.FastReconnect = ttlsMschapv2.FastReconnect;

                if (ttlsMschapv2.ServerCertificate.ServerNameList != null)
                {
                    if (ttlsMschapv2.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (ttlsMschapv2.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (ttlsMschapv2.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Fills campusConMethod for TTLS with GTC, reached through the dispatcher's "TTLS-GTC"
        /// case. It copies the same fields as the other TTLS helpers.
        /// </summary>
        private static bool Get_TTLS_GTC_ConnectionMethod (TtlGtc ttlsGtc, ref CampusConMethod campusConMethod)
        {
            bool retVal = false;
            try
            {
                if (ttlsGtc == null)
                {
                    return retVal;
                }

                // Any missing link in these property chains throws into the catch, and the method
                // returns false with partial writes kept.
                campusConMethod.AuthenticationMode = ttlsGtc.AuthMode.AuthModeType.AuthModeName;
                campusConMethod.AuthProtocol.Name = ttlsGtc.ProtocolName;
                campusConMethod.CredentialSource = ttlsGtc.AuthMode.AuthModeType.CredentialSource.CredentialSource.CredentialType;
                campusConMethod.OuterTunnelIdentity = GetOuterTunnel (ttlsGtc.AuthMode.AuthModeType.OuterTunnel);
                campusConMethod.InnerTunnelIdentity = GetInnerTunnel (ttlsGtc.AuthMode.AuthModeType.InnerTunnel);
                campusConMethod.ValidateServerCertificate = ttlsGtc.ServerCertificate.ValidateCertificate;
                campusConMethod.TrustAnyCA = ttlsGtc.ServerCertificate.TrustAnyCA;

                if (ttlsGtc.AuthMode.AuthModeType.CredentialSource.CredentialSource is Account)
                {
                    Account credentialSource = ttlsGtc.AuthMode.AuthModeType.CredentialSource.CredentialSource as Account;
                    campusConMethod.AccountName = credentialSource.AccountName;
                }

                campusConMethod.FastReconnect = ttlsGtc.FastReconnect;

                if (ttlsGtc.ServerCertificate.ServerNameList != null)
                {
                    if (ttlsGtc.ServerCertificate.ServerNameList.Length > 0)
                        campusConMethod.ValidateServerNames = true;
                    else
                        campusConMethod.ValidateServerNames = false;

                    List<String> serverNames = new List<string> ();
                    serverNames.AddRange (ttlsGtc.ServerCertificate.ServerNameList);
                    foreach (string certServer in serverNames)
                    {
                        if (!string.IsNullOrEmpty (certServer))
                            campusConMethod.ServerNames += certServer + ";";
                    }
                }

                campusConMethod.TrustedCAList.AddRange (ttlsGtc.ServerCertificate.TrustedCAList);
                retVal = true;
            }
            catch (Exception exc)
            {
                _log.Error(exc);
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a new identity from the inner tunnel settings. Only the
        /// DefinedCredentialSourceFormat case is mapped. A null inner tunnel, or any other format
        /// type, returns a fresh CampusTunnelIdentity with its default field values.
        /// </summary>
        private static CampusTunnelIdentity GetInnerTunnel (InnerTunnel innerTunnelIdentity)
        {
            CampusTunnelIdentity retVal = new CampusTunnelIdentity ();
            // The null check comes first in the && expression, so InnerTunnelFormat is never read
            // on a null inner tunnel.
            if (innerTunnelIdentity != null && innerTunnelIdentity.InnerTunnelFormat is DefinedCredentialSourceFormat)
            {
                DefinedCredentialSourceFormat innerTunnelFormat = innerTunnelIdentity.InnerTunnelFormat as DefinedCredentialSourceFormat;
                retVal.IdentityType = innerTunnelFormat.IdentityType;
                retVal.IdentityFormat = innerTunnelFormat.Format;
                // Defined formats carry no literal value, so IdentityFormatValue is set to empty
                // rather than left at its default.
                retVal.IdentityFormatValue = String.Empty;

            }
            return retVal;
        }

        /// <summary>
        /// Builds a new identity from the outer tunnel settings. It maps the three format classes:
        /// defined, predefined and user-specified. A null outer tunnel, or a format of another
        /// type, returns the default identity.
        /// </summary>
        private static CampusTunnelIdentity GetOuterTunnel (OuterTunnel outerTunnelIdentity)
        {
            CampusTunnelIdentity retVal = new CampusTunnelIdentity ();

            // The three type tests below are separate ifs, not else-ifs. If a format object
            // matched more than one of these types, the last matching branch would decide the
            // fields.
            if (outerTunnelIdentity != null)
            {
                if (outerTunnelIdentity.OuterTunnelFormat is DefinedCredentialSourceFormat)
                {
                    DefinedCredentialSourceFormat outerTunnelFormat = outerTunnelIdentity.OuterTunnelFormat as DefinedCredentialSourceFormat;
                    retVal.IdentityType = outerTunnelFormat.IdentityType;
                    retVal.IdentityFormat = outerTunnelFormat.Format;
                    retVal.IdentityFormatValue = String.Empty;
                }

                // For a predefined format, IdentityFormat takes PredefinedValue, and the value
                // field is cleared as in the defined case.
                if (outerTunnelIdentity.OuterTunnelFormat is PredefinedFormat)
                {
                    PredefinedFormat predefinedFormat = outerTunnelIdentity.OuterTunnelFormat as PredefinedFormat;
                    retVal.IdentityType = predefinedFormat.IdentityType;
                    retVal.IdentityFormat = predefinedFormat.PredefinedValue;
                    retVal.IdentityFormatValue = String.Empty;
                }

                // For a user-specified format, IdentityFormat is filled from IdentityType and the
                // literal identity goes into IdentityFormatValue. This is the only branch that
                // sets a non-empty value.
                if (outerTunnelIdentity.OuterTunnelFormat is UserSpecifiedFormat)
                {
                    UserSpecifiedFormat userSpecifiedFormat = outerTunnelIdentity.OuterTunnelFormat as UserSpecifiedFormat;
                    retVal.IdentityType = userSpecifiedFormat.IdentityType;
                    retVal.IdentityFormat = userSpecifiedFormat.IdentityType;
                    retVal.IdentityFormatValue = userSpecifiedFormat.Value;
                }
            }
            return retVal;
        }

    }
}
