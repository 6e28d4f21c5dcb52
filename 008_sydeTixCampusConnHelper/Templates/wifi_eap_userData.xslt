<?xml version="1.0" encoding="utf-8"?>
<!--
  The EAP user data (credentials) of an 802.1X profile, from the WlanSchemaContext the campus
  connection helpers fill, reached as the extension object of namespace http://sydeTixNativeWiFi:
  the user's certificate for TLS, otherwise the user name and password, inside PEAP when the
  outer method is PEAP.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ctx="http://sydeTixNativeWiFi"
    xmlns="http://www.microsoft.com/provisioning/EapHostUserCredentials" exclude-result-prefixes="ctx">
  <xsl:output method="xml" indent="yes" encoding="utf-8" />

  <xsl:template match="/">
    <EapHostUserCredentials xmlns:eapCommon="http://www.microsoft.com/provisioning/EapCommon"
        xmlns:baseEap="http://www.microsoft.com/provisioning/BaseEapMethodUserCredentials">
      <EapMethod>
        <eapCommon:Type><xsl:value-of select="ctx:GetOuterTunnelEapMethod()" /></eapCommon:Type>
        <eapCommon:AuthorId><xsl:value-of select="ctx:GetAuthorID()" /></eapCommon:AuthorId>
      </EapMethod>
      <Credentials>
        <Eap xmlns="http://www.microsoft.com/provisioning/BaseEapUserPropertiesV1">
          <Type><xsl:value-of select="ctx:GetOuterTunnelEapMethod()" /></Type>
          <xsl:choose>
            <xsl:when test="ctx:GetOuterTunnelEapMethod() = '13'">
              <xsl:call-template name="tls" />
            </xsl:when>
            <xsl:when test="ctx:GetOuterTunnelEapMethod() = '25'">
              <EapType xmlns="http://www.microsoft.com/provisioning/MsPeapUserPropertiesV1">
                <RoutingIdentity><xsl:value-of select="ctx:GetOuterTunnelIdentity()" /></RoutingIdentity>
                <Eap xmlns="http://www.microsoft.com/provisioning/BaseEapUserPropertiesV1">
                  <Type><xsl:value-of select="ctx:GetInnerTunnelEapMethod()" /></Type>
                  <xsl:choose>
                    <xsl:when test="ctx:GetInnerTunnelEapMethod() = '13'"><xsl:call-template name="tls" /></xsl:when>
                    <xsl:otherwise><xsl:call-template name="password" /></xsl:otherwise>
                  </xsl:choose>
                </Eap>
              </EapType>
            </xsl:when>
            <xsl:otherwise>
              <xsl:call-template name="password" />
            </xsl:otherwise>
          </xsl:choose>
        </Eap>
      </Credentials>
    </EapHostUserCredentials>
  </xsl:template>

  <xsl:template name="password">
    <EapType xmlns="http://www.microsoft.com/provisioning/MsChapV2UserPropertiesV1">
      <Username><xsl:value-of select="ctx:GetUserName()" /></Username>
      <Password><xsl:value-of select="ctx:GetPassword()" /></Password>
      <LogonDomain />
    </EapType>
  </xsl:template>

  <xsl:template name="tls">
    <EapType xmlns="http://www.microsoft.com/provisioning/EapTlsUserPropertiesV1">
      <Username><xsl:value-of select="ctx:GetUserName()" /></Username>
      <UserCert>
        <xsl:if test="number(ctx:GetCategoryValuesCount('UserCertificate')) &gt; 0">
          <xsl:value-of select="ctx:GetCategoryNextValue()" />
        </xsl:if>
      </UserCert>
    </EapType>
  </xsl:template>
</xsl:stylesheet>
