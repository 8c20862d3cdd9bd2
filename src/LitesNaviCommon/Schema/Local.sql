-- Schema of the local LitesNavi database (SQL Server): the tables and columns this project's code uses.
CREATE TABLE [自社M] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [削除区分] char(1),
    [自社CD] nvarchar(20),
    [自社証明書標準企業CD] nvarchar(20),
    [自社名] nvarchar(100),
    [自社代表者氏名] nvarchar(50),
    [証明書MID] int,
    [自社メールアドレス] nvarchar(256),
    [自社証明書メールアドレス] nvarchar(256),
    [受信サーバー] nvarchar(256),
    [受信ポート] int,
    [送信サーバー] nvarchar(256),
    [送信ポート] int,
    [メールアカウント] nvarchar(256),
    [メールパスワード] nvarchar(256),
    [POP_BEFORE_SMTP] char(1),
    [SMTP認証] char(1),
    [SMTPユーザID] nvarchar(256),
    [SMTPパスワード] nvarchar(256),
    [SMTPSSL認証] char(1),
    [独自ドメイン署名] char(1),
    [備考] nvarchar(256),
    CONSTRAINT [PK_自社M] PRIMARY KEY ([自社CD])
)
GO
CREATE TABLE [自社担当者M] (
    [自社担当者MID] int,
    [自社CD] nvarchar(20),
    [自社決裁者名] nvarchar(50),
    [自社担当者名] nvarchar(50),
    [担当者パスワード] nvarchar(256),
    [自社担当部署名] nvarchar(100),
    [自社担当郵便番号] nvarchar(10),
    [自社担当住所] nvarchar(200),
    [自社担当電話番号] nvarchar(20),
    [自社担当FAX番号] nvarchar(20),
    CONSTRAINT [PK_自社担当者M] PRIMARY KEY ([自社担当者MID])
)
GO
CREATE TABLE [他社M] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [削除区分] char(1),
    [表示No] int,
    [CensNo] nvarchar(10),
    [他社CD] nvarchar(20),
    [他社ＣＤ２] nvarchar(20),
    [他社証明書標準企業CD] nvarchar(20),
    [他社名] nvarchar(100),
    [他社代表者氏名] nvarchar(50),
    [証明書MID] int,
    [他社メールアドレス] nvarchar(256),
    [他社証明書メールアドレス] nvarchar(256),
    [他社転送先メールアドレス１] nvarchar(256),
    [他社転送先メールアドレス２] nvarchar(256),
    [他社転送先メールアドレス３] nvarchar(256),
    [BPID] nvarchar(16),
    [建設業許可区分] nvarchar(40),
    [建設業許可日] nvarchar(40),
    [会社一覧表示フラグ] char(1),
    [備考] nvarchar(256),
    [請求算定方式ＣＤ] nvarchar(10),
    CONSTRAINT [PK_他社M] PRIMARY KEY ([他社CD])
)
GO
CREATE TABLE [証明書M] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [削除区分] char(1),
    [表示No] int,
    [証明書タイプ] smallint,
    [証明書MID] int,
    [パスフレーズ] nvarchar(256),
    [証明書発行機関] nvarchar(256),
    [所有者] nvarchar(128),
    [証明書フィンガプリント] nvarchar(128),
    [シリアルナンバー] nvarchar(64),
    [開始有効期限] nvarchar(20),
    [終了有効期限] nvarchar(20),
    [備考] nvarchar(256),
    CONSTRAINT [PK_証明書M] PRIMARY KEY ([証明書MID])
)
GO
CREATE TABLE [ID管理] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [テーブル名称] nvarchar(50),
    [IDカウンタ] int,
    CONSTRAINT [PK_ID管理] PRIMARY KEY ([テーブル名称])
)
GO
CREATE TABLE [年度M] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [削除区分] char(1),
    [年度ID] int,
    [年度名称] char(4),
    [年度From] datetime,
    [年度To] datetime,
    CONSTRAINT [PK_年度M] PRIMARY KEY ([年度ID])
)
GO
CREATE TABLE [原本] (
    [原本ＩＤ] int,
    [原本インデックスＩＤ] int,
    [クリア署名部ファイルイメージ] image,
    CONSTRAINT [PK_原本] PRIMARY KEY ([原本ＩＤ])
)
GO
CREATE TABLE [原本インデックス] (
    [原本インデックスＩＤ] int,
    [データ作成日] nvarchar(8),
    [情報区分コード] nvarchar(4),
    [工事コード] nvarchar(12),
    [帳票No] nvarchar(14),
    [データ処理No] nvarchar(10),
    CONSTRAINT [PK_原本インデックス] PRIMARY KEY ([原本インデックスＩＤ])
)
GO
CREATE TABLE [送受信インデックス履歴] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [削除区分] char(1),
    [送受信インデックス履歴ＩＤ] int,
    [取引コード] nvarchar(14),
    [送受信区分] nvarchar(1),
    [データ処理No] nvarchar(10),
    [情報区分コード] nvarchar(4),
    [データ作成日] nvarchar(8),
    [発注者コード] nvarchar(12),
    [受注者コード] nvarchar(12),
    [サブセットバージョン] nvarchar(12),
    [契約変更識別コード] nvarchar(2),
    [訂正コード] nvarchar(1),
    [工事コード] nvarchar(12),
    [変更工事コード] nvarchar(12),
    [帳票No] nvarchar(14),
    [注文番号枝番] nvarchar(2),
    [帳票年月日] nvarchar(8),
    [帳票名称] nvarchar(60),
    [参照帳票No] nvarchar(14),
    [参照帳票年月日] nvarchar(8),
    [参照帳票No２] nvarchar(14),
    [帳票データチェック値１] nvarchar(15),
    [帳票データチェック値２] nvarchar(15),
    [帳票データチェック値３] nvarchar(15),
    [帳票データチェック値４] nvarchar(15),
    [帳票データチェック値５] nvarchar(15),
    [帳票データチェック値６] nvarchar(15),
    [帳票データチェック値７] nvarchar(15),
    [帳票データチェック値８] nvarchar(15),
    [帳票データチェック値９] nvarchar(15),
    [送受信ステータス] nvarchar(1),
    [孫受けフラグ] nvarchar(1),
    [孫受け相手取引件コード] nvarchar(14),
    [未送信フラグ] nvarchar(1),
    [添付技術文書有無フラグ] nvarchar(1),
    [技術資料コード] nvarchar(14),
    [メール題名] nvarchar(256),
    [ＣＳＶシーケンス] nvarchar(5),
    [受信確認フラグ] nvarchar(1),
    [注文番号] nvarchar(14),
    [出来高調査回数] nvarchar(3),
    [請求回数] nvarchar(3),
    [参照帳票No３] nvarchar(14),
    [請求予定年月] nvarchar(6),
    [請求完了区分コード] nvarchar(1),
    [出来高・請求・立替査定結果コード] nvarchar(2),
    [請求確認コード] nvarchar(1),
    [処理年月] nvarchar(6),
    CONSTRAINT [PK_送受信インデックス履歴] PRIMARY KEY ([送受信インデックス履歴ＩＤ])
)
GO
CREATE TABLE [送受信インデックス履歴Ｂ] (
    [取引コード] nvarchar(14),
    [送受信区分] nvarchar(1),
    [情報区分コード] nvarchar(4),
    [帳票No] nvarchar(14)
)
GO
CREATE TABLE [技術資料インデックス履歴] (
    [技術資料コード] nvarchar(14),
    CONSTRAINT [PK_技術資料インデックス履歴] PRIMARY KEY ([技術資料コード])
)
GO
CREATE TABLE [添付技術資料情報] (
    [更新日] datetime,
    [更新操作者] nvarchar(50),
    [更新画面ID] nvarchar(50),
    [更新カウンタ] smallint,
    [削除区分] char(1),
    [技術資料コード] nvarchar(14),
    [データシーケンスNo] nvarchar(5),
    [送信前対象パス] nvarchar(260),
    [バイナリ使用フラグ] char(1),
    [技術資料ファイル名] nvarchar(260),
    [バイナリデータ] image,
    CONSTRAINT [PK_添付技術資料情報] PRIMARY KEY ([技術資料コード], [データシーケンスNo])
)
GO
