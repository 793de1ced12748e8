<?xml version="1.0" encoding="utf-8"?>
<!-- The error report of an uploaded correction file: Errors.xml (DocumentElement/Errors) as an HTML table. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/DocumentElement">
    <html>
      <head><title>Error(s) in the uploaded file</title></head>
      <body>
        <h3>Error(s) in the uploaded file</h3>
        <table border="1" cellpadding="4">
          <tr><th>Row No.</th><th>Column No.</th><th>Description</th></tr>
          <xsl:for-each select="Errors">
            <tr>
              <td><xsl:value-of select="RowNo" /></td>
              <td><xsl:value-of select="ColumnNo" /></td>
              <td><xsl:value-of select="Description" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
