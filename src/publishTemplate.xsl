<?xml version="1.0" encoding="utf-8"?>
<!-- The default publishing stylesheet: one HTML page from the model's XML. Model and object
     comments are HTML already (Markdown's output) and go out unescaped. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/Model">
    <html>
      <head>
        <title><xsl:value-of select="@Name" /></title>
      </head>
      <body>
        <h1><xsl:value-of select="@Name" /></h1>
        <xsl:value-of select="Comment" disable-output-escaping="yes" />
        <xsl:for-each select="Group">
          <h2><xsl:value-of select="@Type" /></h2>
          <xsl:for-each select="Object">
            <h3><xsl:value-of select="@Name" /></h3>
            <xsl:value-of select="Comment" disable-output-escaping="yes" />
            <xsl:if test="Attributes/Attribute">
              <table border="1" cellspacing="0" cellpadding="3">
                <tr><th>Name</th><th>Type</th><th>Null</th><th>Key</th><th>Comment</th></tr>
                <xsl:for-each select="Attributes/Attribute">
                  <tr>
                    <td><xsl:value-of select="@name" /></td>
                    <td><xsl:value-of select="@type" /></td>
                    <td><xsl:value-of select="@null" /></td>
                    <td><xsl:if test="@pk = 'true'">PK</xsl:if></td>
                    <td><xsl:value-of select="Comment" /></td>
                  </tr>
                </xsl:for-each>
              </table>
            </xsl:if>
          </xsl:for-each>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
