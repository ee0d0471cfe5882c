<!-- Shared part of every page, put in place of the page's include line before it is compiled -->
<xsl:output method="html" encoding="utf-8"/>
<xsl:variable name="cfg" select="//Config"/>
<xsl:template match="/">
<xsl:text disable-output-escaping="yes">&lt;!DOCTYPE html&gt;</xsl:text>
<html>
<head>
<meta name="viewport" content="width=device-width, initial-scale=1"/>
<title>Karaoke - <xsl:value-of select="$title"/></title>
<style>
body{font-family:sans-serif;margin:8px;background:#eee url(/DEFAULTBGIMAGE.jpg)}
nav a,.btn,button{display:inline-block;margin:2px;padding:6px 10px;background:#369;color:#fff;border:0;text-decoration:none}
img{width:48px;height:48px;vertical-align:middle;margin-right:6px} ul{list-style:none;padding:0} li{margin:6px 0}
.msg{background:#fd8;padding:6px} label{margin-right:10px}
</style>
</head>
<body>
<nav><a href="/?action=home">Home</a><a href="/?action=queue">Queue</a><a href="/?action=top">Top</a><a href="/?action=recent">Recent</a><a href="/?action=new">New</a><a href="/?action=favorite">Favourites</a><a href="/?action=powersearch">Search</a><a href="/?action=usersettings">Me</a><a href="/?action=admin">Admin</a></nav>
<xsl:if test="/Configuration or /MediaLibrary/Participants or $cfg/IsAdmin = 1">
<nav><a href="/?action=adminhome">Admin home</a><a href="/?action=adminpage">Controls</a><a href="/?action=participants">Singers</a><a href="/?action=libraryselect">Libraries</a><a href="/?action=configedit">Settings</a><a href="/?action=adminlogout">Log out</a></nav>
</xsl:if>
<form action="/"><input type="hidden" name="action" value="search"/><input type="hidden" name="lib" value="{$cfg/LibraryKey}"/><input name="key" placeholder="Song or artist"/><button>Search</button></form>
<xsl:for-each select="$cfg/Message"><p class="msg"><xsl:value-of select="."/></p></xsl:for-each>
<h1><xsl:value-of select="$title"/></h1>
<xsl:apply-templates select="/*" mode="page"/>
</body>
</html>
</xsl:template>

<!-- A song opens its page, a folder its list -->
<xsl:template match="Entity">
<li><img src="{Logo}" alt=""/>
<xsl:choose>
<xsl:when test="EntityType = 0"><a href="/?action=folder&amp;id={EntityKey}&amp;lib={LibraryKey}"><xsl:value-of select="Name"/></a></xsl:when>
<xsl:otherwise><a href="/?action=entity&amp;id={EntityKey}&amp;lib={LibraryKey}"><xsl:value-of select="Name"/></a><xsl:if test="Description != ''"> - <xsl:value-of select="Description"/></xsl:if></xsl:otherwise>
</xsl:choose>
</li>
</xsl:template>

<xsl:template match="Navigation" mode="path">
<p><a href="/?action=folder&amp;id=0&amp;lib={LibraryKey}"><xsl:value-of select="LibraryName"/></a>
<xsl:for-each select="ParentPath"> / <a href="/?action=folder&amp;id={@Key}&amp;lib={../LibraryKey}"><xsl:value-of select="."/></a></xsl:for-each></p>
</xsl:template>

<xsl:template match="Navigation" mode="pager">
<p><xsl:if test="TotalEntities"><xsl:value-of select="concat(StartPos, ' - ', StopPos, ' of ', TotalEntities)"/></xsl:if>
<xsl:if test="PrevPage"> <a class="btn" href="/{PrevPage}">Prev</a></xsl:if>
<xsl:if test="NextPage"> <a class="btn" href="/{NextPage}">Next</a></xsl:if></p>
</xsl:template>
