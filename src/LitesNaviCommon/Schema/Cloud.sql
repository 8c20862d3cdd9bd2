-- Schema of the cloud LitesNavi database (SQL Server): the tables and columns this project's code uses.
CREATE TABLE [m_cert] (
    [cert_code] int IDENTITY(1,1),
    [cert_company_code] nvarchar(20),
    [cert_company_name] nvarchar(256),
    [cert_mail_address] nvarchar(256),
    [cert_publickey_size] int,
    [cert_publickey_algorithm] nvarchar(50),
    [cert_houjin_bangou] nvarchar(20),
    [cert_duties_authority] nvarchar(256),
    [cert_issuer] nvarchar(256),
    [cert_serial_number] nvarchar(64),
    [cert_thumbprint] nvarchar(128),
    [cert_valid_from] datetime,
    [cert_valid_to] datetime,
    [cert_data] image,
    [root_group_code] int,
    CONSTRAINT [PK_m_cert] PRIMARY KEY ([cert_code])
)
GO
CREATE TABLE [m_root_group] (
    [root_group_code] int IDENTITY(1,1),
    [cert_root_publickey_algorithm] nvarchar(50),
    [cert_root_issuer] nvarchar(256),
    [cert_root_issuer_all] nvarchar(1024),
    CONSTRAINT [PK_m_root_group] PRIMARY KEY ([root_group_code])
)
GO
CREATE TABLE [m_cert_root] (
    [root_group_code] int,
    [cert_root_priority] int,
    [cert_root_thumbprint] nvarchar(128),
    [cert_root_valid_from] datetime,
    [cert_root_valid_to] datetime,
    [cert_root_data] image,
    CONSTRAINT [PK_m_cert_root] PRIMARY KEY ([root_group_code], [cert_root_priority])
)
GO
CREATE TABLE [m_cert_private] (
    [cert_private_code] int IDENTITY(1,1),
    [cert_code] int,
    [cert_private_data] image,
    CONSTRAINT [PK_m_cert_private] PRIMARY KEY ([cert_private_code])
)
GO
CREATE TABLE [m_user] (
    [censno] nvarchar(7),
    [user_company_code] nvarchar(20),
    CONSTRAINT [PK_m_user] PRIMARY KEY ([censno])
)
GO
CREATE TABLE [t_db_log] (
    [db_log_id] bigint IDENTITY(1,1),
    [created] datetime DEFAULT (getdate()),
    [updated_by] nvarchar(256),
    [instruction] nvarchar(10),
    [table_name] nvarchar(128),
    CONSTRAINT [PK_t_db_log] PRIMARY KEY ([db_log_id])
)
GO
CREATE TABLE [t_db_pk_log] (
    [db_log_id] bigint,
    [column_name] nvarchar(128),
    [pk_value] nvarchar(256),
    CONSTRAINT [PK_t_db_pk_log] PRIMARY KEY ([db_log_id], [column_name])
)
GO
CREATE TABLE [t_db_image_log] (
    [db_log_id] bigint,
    [column_name] nvarchar(128),
    [image_value] image,
    CONSTRAINT [PK_t_db_image_log] PRIMARY KEY ([db_log_id], [column_name])
)
GO
CREATE TABLE [t_db_ntext_log] (
    [db_log_id] bigint,
    [column_name] nvarchar(128),
    [ntext_value] ntext,
    CONSTRAINT [PK_t_db_ntext_log] PRIMARY KEY ([db_log_id], [column_name])
)
GO
CREATE TABLE [t_notification_log] (
    [notification_code] int,
    [detail] nvarchar(256)
)
GO
