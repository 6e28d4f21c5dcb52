<?xml version="1.0" encoding="utf-8"?>
<!--
  The Windows WLAN profile of an 802.1X (WPA/WPA2-Enterprise) network, from the WlanSchemaContext
  the campus connection helpers fill, reached as the extension object of namespace
  http://sydeTixNativeWiFi. The EAP method is the outer one (PEAP 25, TLS 13, TTLS 21, FAST 43)
  with the inner one inside PEAP; a method that brings its own configuration blob gets the blob.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ctx="http://sydeTixNativeWiFi"
    xmlns="http://www.microsoft.com/networking/WLAN/profile/v1" exclude-result-prefixes="ctx">
  <xsl:output method="xml" indent="yes" encoding="utf-8" />

  <xsl:template match="/">
    <WLANProfile>
      <name><xsl:value-of select="ctx:GetProfilename()" /></name>
      <SSIDConfig>
        <SSID><name><xsl:value-of select="ctx:GetSSID()" /></name></SSID>
        <nonBroadcast><xsl:value-of select="ctx:GetNonbroadcast()" /></nonBroadcast>
      </SSIDConfig>
      <connectionType>ESS</connectionType>
      <connectionMode><xsl:value-of select="ctx:GetConnectionMode()" /></connectionMode>
      <MSM>
        <security>
          <authEncryption>
            <authentication><xsl:value-of select="ctx:GetAuthentication()" /></authentication>
            <encryption><xsl:value-of select="ctx:GetEncryption()" /></encryption>
            <useOneX>true</useOneX>
          </authEncryption>
          <OneX xmlns="http://www.microsoft.com/networking/OneX/v1">
            <xsl:if test="ctx:GetLogonMode() = 'preLogon'">
              <singleSignOn><type>preLogon</type></singleSignOn>
            </xsl:if>
            <authMode><xsl:value-of select="ctx:GetAuthMode()" /></authMode>
            <EAPConfig>
              <EapHostConfig xmlns="http://www.microsoft.com/provisioning/EapHostConfig">
                <EapMethod>
                  <Type xmlns="http://www.microsoft.com/provisioning/EapCommon"><xsl:value-of select="ctx:GetOuterTunnelEapMethod()" /></Type>
                  <VendorId xmlns="http://www.microsoft.com/provisioning/EapCommon">0</VendorId>
                  <VendorType xmlns="http://www.microsoft.com/provisioning/EapCommon">0</VendorType>
                  <AuthorId xmlns="http://www.microsoft.com/provisioning/EapCommon"><xsl:value-of select="ctx:GetAuthorID()" /></AuthorId>
                </EapMethod>
                <xsl:choose>
                  <xsl:when test="ctx:GetUseConfigBlob() = 'true'">
                    <ConfigBlob><xsl:value-of select="ctx:GetConfigBlob()" /></ConfigBlob>
                  </xsl:when>
                  <xsl:otherwise>
                    <Config>
                      <Eap xmlns="http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1">
                        <Type><xsl:value-of select="ctx:GetOuterTunnelEapMethod()" /></Type>
                        <xsl:choose>
                          <xsl:when test="ctx:GetOuterTunnelEapMethod() = '13'">
                            <xsl:call-template name="tls" />
                          </xsl:when>
                          <xsl:otherwise>
                            <xsl:call-template name="tunnel" />
                          </xsl:otherwise>
                        </xsl:choose>
                      </Eap>
                    </Config>
                  </xsl:otherwise>
                </xsl:choose>
              </EapHostConfig>
            </EAPConfig>
          </OneX>
        </security>
      </MSM>
    </WLANProfile>
  </xsl:template>

  <!-- A tunnelled method (PEAP and the like): server validation, then the inner method. -->
  <xsl:template name="tunnel">
    <EapType xmlns="http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV1">
      <xsl:call-template name="serverValidation" />
      <FastReconnect><xsl:value-of select="ctx:GetFastReconnect()" /></FastReconnect>
      <InnerEapOptional>false</InnerEapOptional>
      <Eap xmlns="http://www.microsoft.com/provisioning/BaseEapConnectionPropertiesV1">
        <Type><xsl:value-of select="ctx:GetInnerTunnelEapMethod()" /></Type>
        <xsl:choose>
          <xsl:when test="ctx:GetInnerTunnelEapMethod() = '26'">
            <EapType xmlns="http://www.microsoft.com/provisioning/MsChapV2ConnectionPropertiesV1">
              <UseWinLogonCredentials><xsl:value-of select="ctx:GetWindowsLogonCreds()" /></UseWinLogonCredentials>
            </EapType>
          </xsl:when>
          <xsl:when test="ctx:GetInnerTunnelEapMethod() = '13'">
            <xsl:call-template name="tls" />
          </xsl:when>
        </xsl:choose>
      </Eap>
      <EnableQuarantineChecks>false</EnableQuarantineChecks>
      <RequireCryptoBinding>false</RequireCryptoBinding>
      <xsl:if test="ctx:GetIdentityPrivacy() = 'true'">
        <PeapExtensions>
          <IdentityPrivacy xmlns="http://www.microsoft.com/provisioning/MsPeapConnectionPropertiesV2">
            <EnableIdentityPrivacy>true</EnableIdentityPrivacy>
            <AnonymousUserName><xsl:value-of select="ctx:GetOuterTunnelIdentity()" /></AnonymousUserName>
          </IdentityPrivacy>
        </PeapExtensions>
      </xsl:if>
    </EapType>
  </xsl:template>

  <!-- TLS: the certificate from the store or the smart card, and server validation. -->
  <xsl:template name="tls">
    <EapType xmlns="http://www.microsoft.com/provisioning/EapTlsConnectionPropertiesV1">
      <CredentialsSource>
        <xsl:choose>
          <xsl:when test="ctx:GetCertLocation() = 'SmartCard'"><SmartCard /></xsl:when>
          <xsl:otherwise><CertificateStore><SimpleCertSelection>true</SimpleCertSelection></CertificateStore></xsl:otherwise>
        </xsl:choose>
      </CredentialsSource>
      <xsl:call-template name="serverValidation" />
      <DifferentUsername>false</DifferentUsername>
    </EapType>
  </xsl:template>

  <xsl:template name="serverValidation">
    <ServerValidation>
      <DisableUserPromptForServerValidation>false</DisableUserPromptForServerValidation>
      <ServerNames><xsl:value-of select="ctx:GetServerNames()" /></ServerNames>
      <xsl:call-template name="trustedRootCAs">
        <xsl:with-param name="count" select="number(ctx:GetCategoryValuesCount('TrustedCACertificates'))" />
      </xsl:call-template>
    </ServerValidation>
  </xsl:template>

  <!-- One TrustedRootCA per thumbprint of the category, read one by one from the context. -->
  <xsl:template name="trustedRootCAs">
    <xsl:param name="count" />
    <xsl:if test="$count &gt; 0">
      <TrustedRootCA><xsl:value-of select="ctx:GetCategoryNextValue()" /></TrustedRootCA>
      <xsl:call-template name="trustedRootCAs">
        <xsl:with-param name="count" select="$count - 1" />
      </xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
